/*
 * Builds and animates two decorations on the game window: a rover that patrols the moon layer, and
 * pine trees with owl families at the sides of the play areas. MakeRover draws the rover twice,
 * once as a shadow and once as a lit body. Rove then drives it from one open-water spot to the
 * next, and each trip schedules the following one from its completion handler. UpdateOwls places
 * or removes the trees when the background setting changes. Every placement or removal bumps
 * _owlsShowing, and OwlAfter checks its captured value against it, so timers left from an earlier
 * placement do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace IslandGolf;

public partial class GameWindow
{
    /// <summary>
    /// Returns a canvas holding a shadow canvas and a body canvas, both drawn by the same Draw.
    /// Rove reaches the RotateTransform at index 1 of each child's TransformGroup, so that order
    /// must be kept.
    /// </summary>
    private static Canvas MakeRover()
    {
        // Draws the rover once, passing each colour through shade. The shadow pass maps every
        // brush to black and the lit pass keeps it, so both copies share one outline. Null brushes
        // given straight to Add stay unfilled or unstroked in both.
        static void Draw(Canvas canvas, Func<Brush?, Brush?> shade)
        {
            Brush trim = shade(Solid(184, 184, 176))!;

            // Roof frame over the open cockpit
            Add(canvas, Geometry.Parse("M-10,-9 H10 M-10,9 H10 M-1,-9 L-4,-6 M-1,9 L-4,6"), null, trim, 1.1);
            // Six treads with their grooves, three along each side
            foreach (int across in new[] { -10, 0, 10 })
            {
                // Two treads per position, at y = -9.5 and 9.5, each a 6 by 4.4 box centred on
                // (across, side). With across at -10, 0 and 10 this gives six.
                foreach (double side in new[] { -9.5, 9.5 })
                {
                    Add(canvas, new RectangleGeometry(new Rect(across - 3.0, side - 2.2, 6.0, 4.4), 0.8, 0.8),
                        shade(Solid(58, 58, 62)), shade(Solid(32, 32, 34)), 0.4);
                    // Three groove lines cross each tread, at across - 1.5, across and across +
                    // 1.5. Invariant formatting keeps the decimal point a dot in every culture,
                    // which Geometry.Parse needs.
                    Add(canvas, Geometry.Parse(FormattableString.Invariant($"M{across - 1.5},{side - 2.0} V{side + 2.0} M{across},{side - 2.0} V{side + 2.0} M{across + 1.5},{side - 2.0} V{side + 2.0}")),
                        null, shade(Solid(112, 112, 116)), 0.4);
                }
            }
            // Gold deck between the treads
            Add(canvas, new RectangleGeometry(new Rect(-8.0, -6.0, 16.0, 12.0), 1.0, 1.0), shade(Solid(200, 164, 80)), shade(Solid(122, 94, 32)), 0.5);
            // Blue panel with its grid
            Add(canvas, new RectangleGeometry(new Rect(-9.0, -7.0, 15.0, 14.0), 0.6, 0.6), shade(Solid(30, 42, 74)), shade(Solid(154, 154, 150)), 0.5);
            Add(canvas, Geometry.Parse("M-6,-7 V7 M-3,-7 V7 M0,-7 V7 M3,-7 V7 M-9,-3.5 H6 M-9,0 H6 M-9,3.5 H6"),
                null, shade(Solid(58, 80, 128)), 0.35);
            // Sensor head forward with its two dark eyes
            Add(canvas, new RectangleGeometry(new Rect(7.0, -4.0, 3.0, 8.0), 0.5, 0.5), trim, shade(Solid(96, 96, 92)), 0.4);
            // Each eye is an arc ending 0.01 right of its start, which draws an almost full circle
            // of radius 0.9.
            Add(canvas, Geometry.Parse("M10.4,-2.4 a.9,.9 0 1 0 .01,0 M10.4,1.6 a.9,.9 0 1 0 .01,0"), shade(Solid(16, 16, 20))!, null, 0);
            // An antenna mast with its white base
            Add(canvas, Geometry.Parse("M-7,5 L-13,12"), null, trim, 0.6);
            Add(canvas, new EllipseGeometry(new Point(-7, 5), 1.1, 1.1), shade(Solid(232, 232, 226)), null, 0);
        }
        var rover = new Canvas();
        // The shadow sits at 28% opacity. Its offset of 3 right and 4 down comes after scaling and
        // rotation, so it stays the same whichever way the rover faces.
        var shadow = new Canvas { Opacity = 0.28, RenderTransform = new TransformGroup { Children = { new ScaleTransform(RoverSize, RoverSize), new RotateTransform(), new TranslateTransform(3.0, 4.0) } } };
        var car = new Canvas { RenderTransform = new TransformGroup { Children = { new ScaleTransform(RoverSize, RoverSize), new RotateTransform() } } };
        Draw(shadow, _ => Brushes.Black);
        Draw(car, lit => lit);
        rover.Children.Add(shadow);
        rover.Children.Add(car);
        return rover;
    }

    /// <summary>Picks a spot over open water within reach of the Rover, with a clear run from where it stands; null when none is found.</summary>
    private Point? RoverGround(Point near, double reach)
    {
        // Makes up to 40 random tries. Each picks a direction and a distance from 30% to 100% of
        // reach, so a reach of 200 gives 60 to 200.
        for (int attempt = 0; attempt < 40; attempt++)
        {
            double heading = _birdRandom!.NextDouble() * 2.0 * Math.PI;
            double distance = reach * (0.3 + _birdRandom.NextDouble() * 0.7);
            Point candidate = near + new Vector(Math.Cos(heading), Math.Sin(heading)) * distance;
            // Rejects spots within 40 of any screen edge.
            if (candidate.X < 40 || candidate.Y < 40 || candidate.X > _gameVm!.ScreenWidth - 40 || candidate.Y > _gameVm.ScreenHeight - 40)
                continue;
            // The spot must be open water at radius 30 and pass ClearRun from the start.
            if (!_gameVm.IsOpenWater(candidate, 30) || !ClearRun(near, candidate))
                continue;
            return candidate;
        }
        return null;
    }

    /// <summary>One patrol: picks a spot over open water, turns to face it, then drives there leaving tracks, and waits before the next.</summary>
    private void Rove(Canvas rover, TimeSpan delay)
    {
        // Ends the patrol chain once the moon is gone or the rover is no longer on MoonLayer.
        // Every other path ends by calling Rove again.
        if (!_moonAlive || rover.Parent != MoonLayer) return;
        var start = new Point(Canvas.GetLeft(rover), Canvas.GetTop(rover));
        // The rotations of the shadow (index 0) and the body (index 1), animated together so the
        // shadow follows the body.
        var turns = new[] { (RotateTransform)((TransformGroup)((Canvas)rover.Children[0]).RenderTransform).Children[1],
            (RotateTransform)((TransformGroup)((Canvas)rover.Children[1]).RenderTransform).Children[1] };
        if (RoverGround(start, BirdBetween(80.0, 260.0)) is not { } to)
        {
            // When no spot is found, an animation that holds the body's angle where it is serves
            // as a timer. After the delay plus 5 seconds it calls Rove again with no further
            // delay.
            DoubleAnimation wait = new(turns[1].Angle, turns[1].Angle, TimeSpan.FromSeconds(5))
            { BeginTime = delay };
            wait.Completed += (_, _) => Rove(rover, TimeSpan.Zero);
            turns[1].BeginAnimation(RotateTransform.AngleProperty, wait);
            return;
        }

        double before = turns[1].Angle;
        // IEEERemainder wraps the difference into -180..180, so the rover takes the short way
        // round and its angle may leave 0..360. For example, from 170 to a bearing of -170, the
        // difference of -340 becomes 20 and heading is 190.
        double heading = before + Math.IEEERemainder(Math.Atan2(to.Y - start.Y, to.X - start.X) * 180.0 / Math.PI - before, 360);
        // A turn takes at least half a second, even when it is tiny.
        TimeSpan turnTime = TimeSpan.FromSeconds(Math.Max(0.5, Math.Abs(heading - before) / RoverTurnRate));
        TimeSpan driveTime = TimeSpan.FromSeconds((to - start).Length / RoverSpeed);
        var ease = new SineEase { EasingMode = EasingMode.EaseInOut };
        foreach (var turn in turns)
            turn.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(before, heading, turnTime)
            { BeginTime = delay, EasingFunction = ease, FillBehavior = FillBehavior.HoldEnd });

        // Its wake: two tracks along the course, unveiled as it drives and faded out a while later
        double width = 12.35;
        double length = (to - start).Length;
        // Two dashed lines at plus and minus width along the path's own x-axis, rotated by heading
        // about the start point where the path is placed. The clip starts zero wide in the path's
        // local space, so widening it uncovers the tracks in the driving direction.
        var tracks = new Path
        {
            Data = Geometry.Parse(FormattableString.Invariant($"M0,{-width} H{length} M0,{width} H{length}")),
            Stroke = new SolidColorBrush(Color.FromArgb(0x38, 0x30, 0x30, 0x34)),
            StrokeThickness = 5.2,
            StrokeDashArray = new DoubleCollection { 0.35, 0.25 },
            RenderTransform = new RotateTransform(heading),
            Clip = new RectangleGeometry(new Rect(0, -2 * width, 0, 4 * width)),
        };
        Canvas.SetLeft(tracks, start.X);
        Canvas.SetTop(tracks, start.Y);
        // Inserted at index 0 so the tracks draw beneath the rover and everything else on
        // MoonLayer.
        MoonLayer.Children.Insert(0, tracks);
        // Driving begins once the turn has finished.
        TimeSpan departure = delay + turnTime;
        // Half the time, a servo sound is queued for the moment of departure.
        if (_birdRandom!.Next(2) == 0)
            BackdropSound("Moon", IslandGolf.Services.SoundEffects.Kind.Servo, departure, 0.2);
        ((RectangleGeometry)tracks.Clip).BeginAnimation(RectangleGeometry.RectProperty,
            new RectAnimation(new Rect(0, -2 * width, 0, 4 * width), new Rect(0, -2 * width, length, 4 * width), driveTime) { BeginTime = departure });
        // The tracks stay fully visible until TrackLife seconds after arrival, then fade over 8
        // seconds and are removed from MoonLayer.
        var fade = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(8)) { BeginTime = departure + driveTime + TimeSpan.FromSeconds(TrackLife) };
        fade.Completed += (_, _) => MoonLayer.Children.Remove(tracks);
        tracks.BeginAnimation(UIElement.OpacityProperty, fade);

        // Left and top run for the same time, so only drive's completion is handled.
        var drive = new DoubleAnimation(start.X, to.X, driveTime) { BeginTime = departure, FillBehavior = FillBehavior.HoldEnd };
        var climb = new DoubleAnimation(start.Y, to.Y, driveTime) { BeginTime = departure, FillBehavior = FillBehavior.HoldEnd };
        // On arrival, the held animations are cleared and the end values written as local values.
        // A held animation would override any later local value, and clearing it without writing
        // them would snap the rover and its heading back.
        drive.Completed += (_, _) =>
        {
            // A moment, then again
            rover.BeginAnimation(Canvas.LeftProperty, null);
            rover.BeginAnimation(Canvas.TopProperty, null);
            Canvas.SetLeft(rover, to.X); Canvas.SetTop(rover, to.Y);
            foreach (RotateTransform turn in turns)
            {
                turn.BeginAnimation(RotateTransform.AngleProperty, null);
                turn.Angle = heading;
            }

            // The next trip starts after a pause of BirdBetween(2, 8) seconds, from the new spot
            // and heading.
            Rove(rover, TimeSpan.FromSeconds(BirdBetween(2d, 8d)));
        };
        rover.BeginAnimation(Canvas.LeftProperty, drive);
        rover.BeginAnimation(Canvas.TopProperty, climb);
    }

    /// <summary>Shows the owl trees with the night background and takes them down otherwise.</summary>
    private void UpdateOwls()
    {
        // Owls show only while the background setting is exactly "Night". An unchanged state
        // returns early, so repeated calls don't rebuild the trees.
        bool want = _gameVm!.Settings.Background == "Night";
        if (want == _owlsOut) return;
        StopOwls();
        if (!want) return;
        _owlsOut = true;
        PlaceOwlTrees();
    }

    /// <summary>Calls in the owls wherever they are.</summary>
    private void StopOwls()
    {
        _owlsOut = false;
        // Bumping the counter makes every pending OwlAfter timer for the old trees do nothing when
        // it fires.
        _owlsShowing++;
        foreach (var tree in _owlTrees) Overlay.Children.Remove(tree);
        _owlTrees.Clear();
    }

    /// <summary>Woodland: one or two trees at the sides of each play area, each with its owl family on a bough.</summary>
    private void PlaceOwlTrees()
    {
        if (!_owlsOut) return;
        foreach (var tree in _owlTrees) Overlay.Children.Remove(tree);
        _owlTrees.Clear();
        // This placement's number, captured by each owl's timer. A later placement or StopOwls
        // changes _owlsShowing and voids those timers.
        int showing = ++_owlsShowing;
        var areas = _gameVm!.PlayArea;
        // With no play area, the old trees are gone and no new ones are placed.
        if (areas == null || areas.Count == 0) return;
        var random = this._birdRandom;
        double Between(double low, double high) { return low + random.NextDouble() * (high - low); }
        foreach (var area in areas)
        {
        // The first tree goes on a random side. onRight flips after each tree, so a doubled area
        // gets one tree on each side.
        bool onRight = random.Next(2) == 0;
        // A second tree for some, on the other side
        bool doubled = random.Next(3) == 0;
        for (int each = 0; each < (doubled ? 2 : 1); each++)
        {
        // Trees scale with the area's height against 1080, held between 0.7 and 1.6 and varied by
        // 15% either way. An area 540 high clamps to 0.7, giving 0.595 to 0.805.
        double scale = Math.Clamp(area.Height / 1080.0, 0.7, 1.6) * Between(0.85, 1.15);
        // Half the trees sit at the area's top edge, and the rest sit 15% to 45% of its height
        // lower.
        double drop = random.Next(2) == 0 ? 0 : area.Height * Between(0.15, 0.45);
        var tree = MakeOwlTree(OwlFamilies[random.Next(OwlFamilies.Length)]);
        // On the right the tree is drawn as made; on the left a negative x scale mirrors it about
        // its anchor at the area's left edge.
        Canvas.SetLeft(tree, onRight ? area.Right : area.Left);
        Canvas.SetTop(tree, area.Top + drop);
        tree.RenderTransform = new ScaleTransform(onRight ? scale : -scale, scale);
        // Inserted at index 0 so the tree draws behind the rest of Overlay.
        Overlay.Children.Insert(0, tree);
        _owlTrees.Add(tree);
        // Each owl and owlet, found by its Tag, starts WakeOwl after its own 3 to 16 seconds, tied
        // to this placement's number.
        foreach (var owl in tree.Children.OfType<Canvas>().Where(c => c.Tag is "Owl" or "Owlet"))
            OwlAfter(Between(3, 16), showing, owl, WakeOwl);
        onRight = !onRight;
        }
        }
    }

    /// <summary>Runs the owl's next move after a delay, unless the owls were taken down or placed anew meanwhile.</summary>
    private void OwlAfter(double seconds, int showing, Canvas owl, Action<Canvas, int> move)
    {
        // A one-shot timer of at least 10 ms. The tick stops it first, so it never runs twice.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(Math.Max(0.01, seconds)) };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            // move receives showing so it can chain its next step through OwlAfter under the same
            // placement.
            if (showing == _owlsShowing && _owlsOut) move(owl, showing);
        };
        timer.Start();
    }

    /// <summary>A whole pine, a tangle of dark needles on its boughs around a dark trunk, with its owl family.</summary>
    private Canvas MakeOwlTree(bool[] family)
    {
        // BoughTop follows the upper edge of the main limb, which falls from (30, 18) to (-360,
        // 150), a slope of about 0.338, and places an owl 2 lower. At x = -185 it gives about
        // 92.7.
        double Between(double bottom, double top) { return bottom + _birdRandom!.NextDouble() * (top - bottom); }
        double BoughTop(double bough) { return 18 + 0.338 * (30 - bough) + 2.0; }

        var tree = new Canvas { IsHitTestVisible = false };
        var wood = Solid(4, 7, 16);
        var needles = Solid(6, 11, 22);
        var growth = new Canvas();
        Add(growth, Geometry.Parse("M30,18 C-60,38 -190,92 -360,150 C-368,153 -370,158 -362,158 C-190,112 -70,72 30,58 Z"), wood, null);
        (string Up, string Down, double Tip, double Root)[] boughs =
        {
            ("M-120,84 C-140,60 -150,40 -175,22", "M-175,22 C-185,14 -195,10 -205,4", -200, 8),
            ("M-210,104 C-240,96 -262,78 -280,60", "M-280,60 C-290,52 -300,50 -312,42", -312, 44),
            ("M-260,122 C-275,140 -290,160 -300,184", "M-300,184 C-306,192 -314,198 -322,204", -322, 200),
            ("M-60,62 C-70,40 -66,20 -80,0", "M-80,0 C-86,-6 -92,-8 -100,-12", -100, -6),
            ("M-300,138 C-320,120 -340,118 -362,104", "", -366, 106),
            ("M-150,96 C-160,120 -150,140 -170,160", "", -172, 162),
        };
        // Each bough has a thick rising stroke, an optional thinner end, and the point where its
        // needle clump goes. The needles start with one clump of 10 near the limb's base.
        var clumps = new List<(double X, double Y, int Count, double Spread)> { (-20, 40, 10, 34) };
        foreach (var (up, down, tip, root) in boughs)
        {
            // A quarter of the boughs are left out at random, along with their clumps. Each kept
            // bough adds a clump of 10 to 16 needles near its tip, spread 26 to 38.
            if (_birdRandom!.Next(4) == 0) continue;
            Add(growth, Geometry.Parse(up), null, wood, 4.5);
            if (down.Length > 0) Add(growth, Geometry.Parse(down), null, wood, 2.4);
            clumps.Add((tip + Between(-10, 10), root + Between(-8, 8), _birdRandom!.Next(10, 17), Between(26, 38)));
        }
        // One leaf-shaped needle, 18 long, is cloned for every placement with its own scale, turn
        // and offset. Each offset stays within the clump's spread horizontally and 0.7 of it
        // vertically.
        var needle = Geometry.Parse("M0,0 C5,-4.5 13,-4.5 18,0 C13,4.5 5,4.5 0,0 Z");
        // Nonzero fill makes overlapping needles fill as one solid mass.
        var whorls = new GeometryGroup { FillRule = FillRule.Nonzero };
        foreach (var (x, y, count, spread) in clumps)
            for (int each = 0; each < count; each++)
            {
                var placing = new TransformGroup { Children = {
                    new ScaleTransform(Between(0.8, 1.3), Between(0.8, 1.2)),
                    new RotateTransform(Between(0, 360)),
                    new TranslateTransform(x + Between(-spread, spread), y + Between(-spread * 0.7, spread * 0.7)),
                } };
                var whorl = needle.Clone();
                whorl.Transform = placing;
                whorls.Children.Add(whorl);
            }
        Add(growth, whorls, needles, null);
        Flatten(growth);
        tree.Children.Add(growth);

        // The first owl perches 165 to 205 left of the origin. Each next one sits further out, by
        // 46 after a mother (true) or 32 after an owlet, plus up to 14, always on the limb's upper
        // edge.
        double perch = Between(-205, -165);
        foreach (bool mother in family)
        {
            tree.Children.Add(MakeOwl(perch, BoughTop(perch), mother));
            perch -= (mother ? 46 : 32) + Between(0, 14);
        }
        return tree;
    }

    /// <summary>An owl on its bough: body, and a head of its own with facial disc and eyes that start hidden.</summary>
    private static Canvas MakeOwl(double x, double y, bool mother)
    {
        // Owlets are drawn at 0.58 of a mother's size. Scaling comes before the move to (x, y), so
        // the perch point itself is not scaled.
        double scale = mother ? 1.0 : 0.58;
        // The Tag is how PlaceOwlTrees finds the owls among a tree's children.
        var owl = new Canvas
        {
            Tag = mother ? "Owl" : "Owlet",
            RenderTransform = new TransformGroup { Children = { new ScaleTransform(scale, scale), new TranslateTransform(x, y) } },
        };
        var feathers = Solid(7, 10, 20);
        // A pale outline over the dark plumage
        var shading = new SolidColorBrush(Color.FromArgb(0x50, 0x6A, 0x78, 0x9A));

        var body = new Canvas();
        if (mother)
        {
            Add(body, Geometry.Parse("M0,6 C-9,4 -18,-4 -20,-18 C-22,-32 -18,-44 -12,-50 L12,-50 C18,-44 22,-32 20,-18 C18,-4 9,4 0,6 Z"), feathers, shading, 0.6);
            Add(body, Geometry.Parse("M-6,-1 L-8,4 M-3,0 L-3,5 M3,0 L3,5 M6,-1 L8,4"), null, feathers, 1.6);
        }
        else
        {
            Add(body, Geometry.Parse("M-17,0 C-23,-12 -22,-30 -15,-40 C-9,-47 9,-47 15,-40 C22,-30 23,-12 17,0 Z"), feathers, shading, 0.8);
        }
        // A stroke of lighter down along one side
        Add(body, Geometry.Parse(mother ? "M12,-46 C19,-36 20,-16 16,-2" : "M13,-38 C20,-28 21,-12 16,-2"), null,
            new SolidColorBrush(Color.FromArgb(0x40, 0x9A, 0xA8, 0xC8)), 1.4);
        owl.Children.Add(body);

        // Per-kind head values: the neck point where the head pivots, the eye height, the eyes'
        // distance from centre and their radius.
        double top = mother ? -46 : -38;
        double eyeY = mother ? -58 : -52;
        double eyeX = mother ? 6.2 : 7.4;
        double eyeSize = mother ? 3.6 : 4.6;
        // The head turns and shifts on its own, apart from the body
        var headTurn = new RotateTransform(0, 0, top);
        var motion = new TranslateTransform();
        var head = new Canvas { RenderTransform = new TransformGroup { Children = { headTurn, motion } } };
        // The mother's head carries two ear tufts; an owlet's is round
        if (mother)
        {
            Add(head, Geometry.Parse("M-15,-48 C-17,-62 -10,-70 0,-70 C10,-70 17,-62 15,-48 C10,-43 -10,-43 -15,-48 Z M-12,-64 L-17,-78 L-6,-68 Z M12,-64 L17,-78 L6,-68 Z"), feathers, shading, 0.6);
        }
        else
        {
            Add(head, new EllipseGeometry(new Point(0, -52), 15, 14), feathers, shading, 0.8);
        }
        // The facial discs and beak start fully transparent, as do the eyes below; they appear
        // only once their Opacity is raised.
        var mask = new Canvas { Opacity = 0 };
        // A facial disc round each eye
        var disc = new RadialGradientBrush(Color.FromArgb(0xC0, 0xC8, 0xD2, 0xE4), Color.FromArgb(0x30, 0x7A, 0x88, 0xA8));
        // Each disc is about twice the eye's size, 2.1 times its radius across and 2.2 times tall.
        Add(mask, new EllipseGeometry(new Point(-eyeX, eyeY), eyeSize * 2.1, eyeSize * 2.2), disc, null);
        Add(mask, new EllipseGeometry(new Point(eyeX, eyeY), eyeSize * 2.1, eyeSize * 2.2), disc, null);
        // Its beak between the eyes
        Add(mask, Geometry.Parse(FormattableString.Invariant($"M-2,{eyeY + eyeSize * 0.8} L2,{eyeY + eyeSize * 0.8} L0,{eyeY + eyeSize * 2.4} Z")),
            Solid(154, 134, 94), null);
        head.Children.Add(mask);
        var eyes = new Canvas { Opacity = 0 };
        foreach (double side in new[] { -1.0, 1.0 })
        {
            // Each eye is a gradient iris, a dark pupil half its size, and a small white glint up
            // and to the left.
            Add(eyes, new EllipseGeometry(new Point(side * eyeX, eyeY), eyeSize, eyeSize),
                new RadialGradientBrush(Color.FromRgb(0xFF, 0xD8, 0x50), Color.FromRgb(0xE0, 0x8A, 0x10)), null);
            Add(eyes, new EllipseGeometry(new Point(side * eyeX, eyeY), eyeSize * 0.5, eyeSize * 0.5), Solid(8, 6, 4), null);
            Add(eyes, new EllipseGeometry(new Point(side * eyeX - eyeSize * 0.3, eyeY - eyeSize * 0.35), eyeSize * 0.18, eyeSize * 0.18), Brushes.White, null);
        }
        // The eyes are added after the mask so they draw on top of the discs.
        head.Children.Add(eyes);
        owl.Children.Add(head);
        return owl;
    }
}
