using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IslandGolf.Services;

namespace IslandGolf;

public partial class GameWindow
{
    private void Wander(Canvas animal, TimeSpan delay, bool peacock)
    {
        // Back on open ground facing a random way, fading in before the next walk; with no open
        // ground in view it waits a while and looks again.
        void ComeBack()
        {
            // ComeBack runs from a timer, so the animal may no longer belong to the layer by then.
            if (!EdenHere(animal, EdenLayer)) return;
            var walker = (Walker)animal.Tag;
            if (OpenGround(40) is not { } ground)
            {
                // A NaN position makes the next Wander skip the search and fade out. Calling it
                // with an 8 s delay on an already hidden animal means the next look comes at about
                // 18 s: 8 s, plus a zero-length fade, plus the timer's 8 + 2 s.
                walker.At = new Point(double.NaN, double.NaN);
                Wander(animal, TimeSpan.FromSeconds(8), peacock);
                return;
            }
            SetDown(animal, walker, ground);
            var appear = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(1.5));
            appear.Completed += (_, _) => Wander(animal, TimeSpan.FromSeconds(BirdBetween(1, 4)), peacock);
            animal.BeginAnimation(OpacityProperty, appear);
        }

        if (!EdenHere(animal, EdenLayer)) return;
        var walker = (Walker)animal.Tag;
        double speed = peacock ? PeacockSpeed : DeerSpeed;
        var body = (Canvas)animal.Children[1];
        // The animal keeps a 30-unit margin from every screen edge.
        var room = new Rect(30, 30,
            _gameVm.ScreenWidth - 60, _gameVm.ScreenHeight - 60);

        // Up to a dozen random tries for somewhere to walk: a turn of up to
        // 110 degrees either way, 40 to 140 units on, inside the island and
        // with a clear way there.
        Point? target = null;
        double heading = walker.Heading;
        // A NaN position means the animal has not been set down, so the search is skipped and it
        // goes straight to the fade-out branch.
        if (!double.IsNaN(walker.At.X))
        {
            for (var candidate = 0; candidate < 12 && target is null; candidate++)
            {
                double turn = walker.Heading + BirdBetween(-110, 110);
                double length = BirdBetween(40, 140);
                var point = walker.At + new Vector(
                    Math.Cos(turn * Math.PI / 180), Math.Sin(turn * Math.PI / 180)) * length;
                if (room.Contains(point) && _gameVm.IsClearWay(walker.At, point, 24))
                {
                    target = point;
                    heading = turn;
                }
            }
        }

        // A visible animal fades out over 1 s. A hidden one gets a zero-length fade, so its
        // handler runs right away.
        if (target is not { } destination)
        {
            // Nowhere to go: out with a fade, back later.
            var fade = new DoubleAnimation(0, TimeSpan.FromSeconds(animal.Opacity > 0 ? 1 : 0)) 
                { BeginTime = delay };
            fade.Completed += (_, _) =>
            {
                animal.Visibility = Visibility.Collapsed;
                Face(animal, 0);
                walker.At = new Point(double.NaN, double.NaN);
                walker.Heading = 0;
                animal.Opacity = 0;
                // The wait after the fade is the delay again plus 2 s. The timer stops on its
                // first tick, so it fires once.
                var timer = new System.Windows.Threading.DispatcherTimer
                    { Interval = delay + TimeSpan.FromSeconds(2) };
                timer.Tick += (_, _) => { timer.Stop(); ComeBack(); };
                timer.Start();
            };
            animal.BeginAnimation(OpacityProperty, fade);
            return;
        }

        // Turn to face the new heading, walk there in a straight line, then
        // pause before the next leg. It all runs on animations, so repeating
        // it needs nothing from the tick.
        double turning = (((heading - walker.Heading) % 360) + 540) % 360 - 180;
        // turning is the shortest signed turn in [-180, 180). For example, 350 to 10 gives ((-340
        // + 540) % 360) - 180 = 20. The +540 keeps C#'s remainder from going negative. Turning
        // runs at 150 degrees per second plus 0.1 s, so a 90-degree turn takes 0.7 s.
        var pivoting = TimeSpan.FromSeconds(Math.Abs(turning) / 150 + 0.1);
        foreach (var turn in Turns(animal))
            turn.BeginAnimation(RotateTransform.AngleProperty,
                new DoubleAnimation(walker.Heading, walker.Heading + turning, pivoting)
                    { BeginTime = delay, EasingFunction = new SineEase() });
        var walk = destination - walker.At;
        // Walk time is distance over speed, in units per second.
        var walking = TimeSpan.FromSeconds(walk.Length / speed);
        var moveX = new DoubleAnimation(walker.At.X, destination.X, walking)
            { BeginTime = delay + pivoting };
        var moveY = new DoubleAnimation(walker.At.Y, destination.Y, walking)
            { BeginTime = delay + pivoting };
        Timeline.SetDesiredFrameRate(moveX, 20);
        Timeline.SetDesiredFrameRate(moveY, 20);
        animal.BeginAnimation(Canvas.LeftProperty, moveX);
        animal.BeginAnimation(Canvas.TopProperty, moveY);
        // The walker's state jumps to the end of the leg as soon as the leg starts, so the next
        // Wander starts from the destination.
        walker.At = destination;
        walker.Heading += turning;
        var pausing = delay + pivoting + walking;
        var pause = TimeSpan.FromSeconds(BirdBetween(4, 12));
        // This timeline's Completed starts the next leg, so both branches must end it exactly at
        // the end of the pause.
        var clock = new DoubleAnimationUsingKeyFrames { BeginTime = pausing };
        if (peacock)
        {
            // Half the time a peacock fans its tail for the pause, with a call,
            // shivering it while open, and folds it again before the next walk.
            var wings = (Canvas)body.Children[0];
            var tail = (ScaleTransform)((Canvas)body.Children[^1]).RenderTransform;
            bool display = (_birdRandom.Next(2)) == 0;
            // Without a display, tailUp stays 0: the tail stays folded and the wings' 1 - tailUp
            // stays 1, so nothing shows.
            double tailUp = display ? 1.0 : 0.0;
            if (display)
            {
                pause = TimeSpan.FromSeconds(BirdBetween(7, 11));
                BackdropSound("Eden", SoundEffects.Kind.Peacock, pausing + TimeSpan.FromSeconds(0.3), 0.35);
            }
            clock.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            clock.KeyFrames.Add(new EasingDoubleKeyFrame(tailUp,
                KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.9)),
                new BackEase { Amplitude = 0.2 }));
            // The tail shivers every 0.12 s, starting 1.5 s into the pause and stopping 1.2 s
            // before the end, ahead of the fold frame at pause - 0.9. A 9 s pause gives frames
            // from 1.5 s to 7.7 s.
            for (double at = 0.9 + 0.6; display && at < pause.TotalSeconds - 1.2; at += 0.12)
                clock.KeyFrames.Add(new DiscreteDoubleKeyFrame(at % 0.24 < 0.12 ? 0.97 : 1.0,
                    KeyTime.FromTimeSpan(TimeSpan.FromSeconds(at))));
            clock.KeyFrames.Add(new LinearDoubleKeyFrame(tailUp,
                KeyTime.FromTimeSpan(pause - TimeSpan.FromSeconds(0.9))));
            clock.KeyFrames.Add(new LinearDoubleKeyFrame(0,
                KeyTime.FromTimeSpan(pause)));
            // The clones are taken before Completed is hooked, so only the original starts the
            // next walk.
            var runs = Enumerable.Range(0, 3).Select(_ => clock.Clone()).ToArray();
            clock.Completed += (_, _) => Wander(animal, TimeSpan.Zero, peacock);
            tail.BeginAnimation(ScaleTransform.ScaleYProperty, clock);
            tail.BeginAnimation(ScaleTransform.ScaleXProperty, runs[0]);
            var wingsShown = new DoubleAnimationUsingKeyFrames { BeginTime = pausing };
            wingsShown.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            // During a display the wings are hidden from 0.3 s into the pause until 0.3 s before
            // its end.
            wingsShown.KeyFrames.Add(new DiscreteDoubleKeyFrame(1 - tailUp, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.3))));
            wingsShown.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(pause - TimeSpan.FromSeconds(0.3))));
            wings.BeginAnimation(OpacityProperty, wingsShown);
            foreach (var part in new[] { (Canvas)((Canvas)animal.Children[0]).Children[^1] })
            {
                var crown = (ScaleTransform)part.RenderTransform;
                crown.BeginAnimation(ScaleTransform.ScaleXProperty, runs[1]);
                crown.BeginAnimation(ScaleTransform.ScaleYProperty, runs[2]);
            }
        }
        else
        {
            // Grazing: the head goes down, comes up every few seconds for a
            // look round, and is up again as the pause ends.
            var head = (ScaleTransform)((Canvas)body.Children[^1]).RenderTransform;
            // Head scale 1 means up and 0.72 means down.
            clock.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            clock.KeyFrames.Add(new EasingDoubleKeyFrame(0.72, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.6)),
                new SineEase()));
            // Look-ups start 2–4 s into the pause and come every 3–6 s. The last one starts before
            // pause - 2.6, so it ends 1.9 s later, before the final hold frame.
            for (double start = BirdBetween(2, 4);
                 start < pause.TotalSeconds - 2.6; start += BirdBetween(3, 6))
            {
                clock.KeyFrames.Add(new LinearDoubleKeyFrame(0.72,
                    KeyTime.FromTimeSpan(TimeSpan.FromSeconds(start))));
                clock.KeyFrames.Add(new EasingDoubleKeyFrame(1,
                    KeyTime.FromTimeSpan(TimeSpan.FromSeconds(start + 0.4)), new SineEase()));
                clock.KeyFrames.Add(new LinearDoubleKeyFrame(1,
                    KeyTime.FromTimeSpan(TimeSpan.FromSeconds(start + 1.4))));
                clock.KeyFrames.Add(new EasingDoubleKeyFrame(0.72,
                    KeyTime.FromTimeSpan(TimeSpan.FromSeconds(start + 1.9)), new SineEase()));
            }
            clock.KeyFrames.Add(new LinearDoubleKeyFrame(0.72,
                KeyTime.FromTimeSpan(pause - TimeSpan.FromSeconds(0.6))));
            clock.KeyFrames.Add(new EasingDoubleKeyFrame(1,
                KeyTime.FromTimeSpan(pause), new SineEase()));
            Timeline.SetDesiredFrameRate(clock, 20);
            clock.Completed += (_, _) => Wander(animal, TimeSpan.Zero, peacock);
            head.BeginAnimation(ScaleTransform.ScaleXProperty, clock);
        }
    }

    // The tree of knowledge seen from above: a broad crown of leaves, lighter where the sun
    // catches it, hung with red apples, over its long shadow.
    private static Canvas MakeTreeOfKnowledge()
    {
        return WithShadow((c, shade) =>
        {
            // The crown is a central circle of radius 34 ringed by nine circles of radius 22 at
            // distance 30.
            var crown = EdenSurface.Union(Enumerable.Range(0, 9)
                .Select(i => (new Point(Math.Cos(i * Math.PI * 2 / 9) * 30, Math.Sin(i * Math.PI * 2 / 9) * 30), 22.0))
                .Append((new Point(0, 0), 34.0)));
            Add(c, crown, shade(Solid(38, 96, 30)), shade(Solid(22, 60, 18)), 1);
            // The sunlit patch is centred at (-8, -8), so it lies toward the upper left of the
            // crown.
            var sunlit = EdenSurface.Union(Enumerable.Range(0, 7)
                .Select(i => (new Point(-8 + Math.Cos(i * Math.PI * 2 / 7) * 18, -8 + Math.Sin(i * Math.PI * 2 / 7) * 18), 13.0)));
            Add(c, sunlit, shade(Solid(92, 160, 54)));
            // The apples, spread out from the middle.
            for (var i = 0; i < 12; i++)
            {
                // The angle steps 2.4 radians per apple while the distance grows from 8 to 45.4,
                // which keeps neighbouring apples from lining up.
                var at = new Point(Math.Cos(i * 2.4) * (8 + i * 3.4), Math.Sin(i * 2.4) * (8 + i * 3.4));
                Add(c, new EllipseGeometry(at, 3, 3), shade(Solid(216, 30, 58)), shade(Solid(122, 16, 30)), 0.4);
            }
        }, 24, 0.28);
    }

    // Now and then an apple drops from the tree, rolls out from under its leaves and lies in
    // the grass a while before it is gone; then the next one falls.
    private void DropApple(Canvas tree, TimeSpan delay)
    {
        // Once the tree fails this check no apple is added and the chain of drops ends.
        if (!EdenHere(tree, EdenLayer)) return;
        double angle = BirdBetween(0, 2 * Math.PI);
        var way = new Vector(Math.Cos(angle), Math.Sin(angle));
        // The apple starts 24–40 units from the trunk and rolls another 30–50 units straight
        // outward.
        var from = new Point(0, 0) + way * BirdBetween(24, 40);
        var to = from + way * BirdBetween(30, 50);
        var apple = WithShadow((c, shade) =>
        {
            Add(c, new EllipseGeometry(new Point(0, 0), 3.4, 3.4), shade(Solid(216, 30, 58)), shade(Solid(122, 16, 30)), 0.4);
            Add(c, Geometry.Parse("M0,-3 L0.8,-5"), null, shade(Solid(90, 60, 30)), 0.8);
        }, 2, 0.3);
        apple.Opacity = 0;
        // Between the tree's shadow and its crown, so it comes out from under the leaves.
        tree.Children.Insert(1, apple);
        var roll = TimeSpan.FromSeconds(1.2);
        var ease = new QuadraticEase { EasingMode = EasingMode.EaseOut };
        apple.BeginAnimation(Canvas.LeftProperty, new DoubleAnimation(from.X, to.X, roll) { BeginTime = delay, EasingFunction = ease });
        apple.BeginAnimation(Canvas.TopProperty, new DoubleAnimation(from.Y, to.Y, roll) { BeginTime = delay, EasingFunction = ease });
        var lying = roll + TimeSpan.FromSeconds(BirdBetween(8, 15));
        // The apple shows from the start of the drop, stays through the 1.2 s roll and another
        // 8–15 s, then fades over 1 s.
        var seen = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        seen.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        seen.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(lying)));
        seen.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(lying + TimeSpan.FromSeconds(1))));
        // The apple belongs to this call. It is removed before the next drop is scheduled 8–20 s
        // later.
        seen.Completed += (_, _) =>
        {
            tree.Children.Remove(apple);
            DropApple(tree, TimeSpan.FromSeconds(BirdBetween(8, 20)));
        };
        apple.BeginAnimation(OpacityProperty, seen);
    }

    // The lion lying down with the lamb curled against its side, seen from above. The lion's
    // head and then its tail are the last two parts, each turning on its own.
    private static Canvas MakeLionAndLamb()
    {
        var pair = WithShadow((c, shade) =>
        {
            // The lamb, a woolly curl along the lion's flank, and its face.
            var wool = EdenSurface.Union(Enumerable.Range(0, 6)
                .Select(i => (new Point(-14 + i * 4, 13 + (i % 2 == 0 ? -1.2 : 1.2)), 4.4)));
            Add(c, wool, shade(Solid(244, 240, 228)), shade(Solid(190, 184, 168)), 0.5);
            Add(c, new EllipseGeometry(new Point(10, 12.6), 3.2, 2.4), shade(Solid(232, 206, 190)), shade(Solid(170, 140, 124)), 0.4);
            Add(c, Geometry.Parse("M8.6,10.6 L7,8.8 M8.6,14.6 L7,16.4"), null, shade(Solid(214, 180, 164)), 1.4);
            // The lion's body and forepaws.
            Add(c, new EllipseGeometry(new Point(-6, 0), 17, 8.4), shade(Solid(200, 150, 70)), shade(Solid(130, 90, 40)), 0.6);
            Add(c, new EllipseGeometry(new Point(13, -5), 4.4, 2.2), shade(Solid(206, 158, 78)), shade(Solid(130, 90, 40)), 0.4);
            Add(c, new EllipseGeometry(new Point(13, 5), 4.4, 2.2), shade(Solid(206, 158, 78)), shade(Solid(130, 90, 40)), 0.4);
            // The head in its mane, turning about the neck.
            var head = new Canvas { RenderTransform = new RotateTransform(0, 7, 0) };
            // The mane is ten circles round (11, 0), under the face at (13, 0). The head turns
            // about (7, 0).
            var mane = EdenSurface.Union(Enumerable.Range(0, 10)
                .Select(i => (new Point(11 + Math.Cos(i * Math.PI / 5) * 5.6, Math.Sin(i * Math.PI / 5) * 5.6), 3.4)));
            Add(head, mane, shade(Solid(140, 82, 30)), shade(Solid(96, 56, 20)), 0.5);
            Add(head, new EllipseGeometry(new Point(13, 0), 5, 4), shade(Solid(214, 166, 86)), null);
            Add(head, new EllipseGeometry(new Point(17.4, 0), 1.2, 1.4), shade(Solid(70, 40, 30)));
            c.Children.Add(head);
            // The tail, flicking about the rump.
            var tail = new Canvas { RenderTransform = new RotateTransform(0, -22, 0) };
            // The tail turns about (-22, 0), where its curve starts. Being added after the head
            // keeps it the last child.
            Add(tail, Geometry.Parse("M-22,0 C-28,-1 -32,2 -36,0"), null, shade(Solid(180, 130, 60)), 1.4);
            Add(tail, new EllipseGeometry(new Point(-37, 0), 2.4, 1.8), shade(Solid(120, 70, 26)));
            c.Children.Add(tail);
        }, 6, 0.28, 1.4);
        pair.Opacity = 0;
        return pair;
    }

    private static Canvas MakeRabbit()
    {
        var rabbit = WithShadow((c, shade) =>
        {
            // White tail tuft at the back.
            Add(c, new EllipseGeometry(new Point(-6.4, 0), 2, 2), shade(Solid(248, 246, 240)));
            // Body, then the head.
            Add(c, new EllipseGeometry(new Point(-1, 0), 6, 4.6), shade(Solid(154, 132, 104)), shade(Solid(106, 88, 64)), 0.4);
            Add(c, new EllipseGeometry(new Point(5.4, 0), 3.2, 2.8), shade(Solid(164, 142, 112)));
            // Ears laid back along the body.
            Add(c, Geometry.Parse("M4.4,-1.4 C2,-2.6 -.4,-3 -2.6,-2.6 M4.4,1.4 C2,2.6 -.4,3 -2.6,2.6"),
                null, shade(Solid(138, 116, 90)), 1.5);
            // Pink nose.
            Add(c, new EllipseGeometry(new Point(8.2, 0), 0.7, 0.7), shade(Solid(216, 154, 154)));
        }, 3, 0.3, 1.5);
        // Tag holds the position and heading between runs, NaN until the first one.
        rabbit.Tag = new Walker { At = new Point(double.NaN, double.NaN) };
        rabbit.Opacity = 0;
        return rabbit;
    }

    // Sets a walker down on open ground, facing a random way and shown, its old run's motion let go.
    private void SetDown(Canvas animal, Walker walker, Point ground)
    {
        // Clearing the animations drops the values held from the last run, which would otherwise
        // override the new SetLeft and SetTop.
        walker.At = ground;
        walker.Heading = BirdBetween(0, 360);
        animal.BeginAnimation(Canvas.LeftProperty, null);
        animal.BeginAnimation(Canvas.TopProperty, null);
        Canvas.SetLeft(animal, ground.X);
        Canvas.SetTop(animal, ground.Y);
        Face(animal, walker.Heading);
        animal.Visibility = Visibility.Visible;
    }

    // A run: three to six hops in a random direction within 120 degrees of the
    // last heading, staying on the island with a clear way. If no such run
    // turns up in a few tries, the rabbit fades out and comes back later.
    private void Bound(Canvas rabbit, TimeSpan delay)
    {
        // Back on open ground facing a random way, then off on the next run.
        void ComeBack()
        {
            if (!EdenHere(rabbit, EdenLayer)) return;
            var walker = (Walker)rabbit.Tag;
            // With no ground the position becomes NaN and Bound fades out again. For a hidden
            // rabbit the next look then comes 2d + 2 s later, which is 6–12 s for a delay d of 2–5
            // s.
            if (OpenGround(30) is { } ground)
            {
                SetDown(rabbit, walker, ground);
                rabbit.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromSeconds(1)));
            }
            else walker.At = new Point(double.NaN, double.NaN);
            Bound(rabbit, TimeSpan.FromSeconds(BirdBetween(2, 5)));
        }

        if (!EdenHere(rabbit, EdenLayer)) return;
        var walker = (Walker)rabbit.Tag;
        var room = new Rect(30, 30,
            _gameVm.ScreenWidth - 60, _gameVm.ScreenHeight - 60);
        // Next(3, 7) gives 3 to 6 hops of 16 units each, so a run covers 48 to 96 units.
        int count = _birdRandom.Next(3, 7);
        Point? end = null;
        double heading = walker.Heading;
        if (!double.IsNaN(walker.At.X))
        {
            for (var candidate = 0; candidate < 10 && end is null; candidate++)
            {
                double turn = walker.Heading + BirdBetween(-120, 120);
                var hop = walker.At + new Vector(
                    Math.Cos(turn * Math.PI / 180), Math.Sin(turn * Math.PI / 180)) * 16 * count;
                // A run needs a 14-unit clearance, against 24 for a walk.
                if (room.Contains(hop) && _gameVm.IsClearWay(walker.At, hop, 14))
                {
                    end = hop;
                    heading = turn;
                }
            }
        }
        if (end is not { } finished)
        {
            // A visible rabbit fades over 0.6 s. A hidden one finishes at once.
            var fade = new DoubleAnimation(0, TimeSpan.FromSeconds(rabbit.Opacity > 0 ? 0.6 : 0))
                { BeginTime = delay };
            fade.Completed += (_, _) =>
            {
                rabbit.Visibility = Visibility.Collapsed;
                rabbit.Opacity = 0;
                var timer = new System.Windows.Threading.DispatcherTimer
                    { Interval = delay + TimeSpan.FromSeconds(2) };
                timer.Tick += (_, _) => { timer.Stop(); ComeBack(); };
                timer.Start();
            };
            rabbit.BeginAnimation(OpacityProperty, fade);
            return;
        }
        // Turn in place, then hop there on linear keyframes, the body growing
        // at the top of each hop and shrinking back on landing.
        double turning = (((heading - walker.Heading) % 360) + 540) % 360 - 180;
        foreach (var turn in Turns(rabbit))
            turn.BeginAnimation(RotateTransform.AngleProperty,
                new DoubleAnimation(walker.Heading, walker.Heading + turning, TimeSpan.FromSeconds(0.2))
                    { BeginTime = delay });
        // Hopping starts 0.05 s after the 0.2 s turn ends.
        var hopping = delay + TimeSpan.FromSeconds(0.25);
        var xs = new DoubleAnimationUsingKeyFrames { BeginTime = hopping };
        var ys = new DoubleAnimationUsingKeyFrames { BeginTime = hopping };
        var squash = new DoubleAnimationUsingKeyFrames { BeginTime = hopping };
        var steps = (finished - walker.At) / count;
        // There are count + 1 landing frames 0.26 s apart, the first at the current position.
        // Scale is 1.3 on landing and 1.55 midway. Three hops land at 0, 0.26, 0.52 and 0.78 s and
        // peak at 0.13, 0.39 and 0.65 s.
        for (int step = 0; step <= count; step++)
        {
            var point = walker.At + steps * step;
            var landed = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(step * 0.26));
            xs.KeyFrames.Add(new LinearDoubleKeyFrame(point.X, landed));
            ys.KeyFrames.Add(new LinearDoubleKeyFrame(point.Y, landed));
            squash.KeyFrames.Add(new LinearDoubleKeyFrame(1.3, landed));
            if (step < count)
                squash.KeyFrames.Add(new LinearDoubleKeyFrame(1.55,
                    KeyTime.FromTimeSpan(TimeSpan.FromSeconds((step + 0.5) * 0.26))));
        }
        rabbit.BeginAnimation(Canvas.LeftProperty, xs);
        rabbit.BeginAnimation(Canvas.TopProperty, ys);
        // This relies on child 1 carrying a TransformGroup whose first child is a ScaleTransform.
        var scale = (ScaleTransform)((TransformGroup)((Canvas)rabbit.Children[1]).RenderTransform).Children[0];
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, squash);
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, squash.Clone());
        // The state moves to the end of the run before the hops play, so the next run starts from
        // there.
        walker.At = finished;
        walker.Heading += turning;
        // Animating opacity from 1 to 1 acts as a timer. It starts after the last landing, holds
        // for a 2–7 s rest, then starts the next run.
        var tick = new DoubleAnimation(1, 1, TimeSpan.FromSeconds(BirdBetween(2, 7)))
            { BeginTime = delay + TimeSpan.FromSeconds(0.25 + count * 0.26) };
        tick.Completed += (_, _) => Bound(rabbit, TimeSpan.Zero);
        rabbit.BeginAnimation(OpacityProperty, tick);
    }

    // A butterfly: fore and hind wings as mirrored pairs in one set that flaps
    // as a unit, with spots, a body and antennae. Kinds differ in colour.
    private static Canvas MakeButterfly(int kind)
    {
        // Kinds wrap around the palette, so any kind of zero or more is valid. A negative kind
        // gives a negative index.
        var (wing, edge, spot) = ButterflyColours[kind % ButterflyColours.Length];
        var wingsets = new List<Canvas>();
        var canvas = WithShadow((c, shade) =>
        {
            // One wing set holding both mirrored pairs, so the wings flap as
            // one unit off the body.
            var set = new Canvas { RenderTransform = new ScaleTransform(1, 1) };
            Add(set, Geometry.Parse("M0,0 C2,-4 6,-8 4,-10 C0,-11 -2,-6 0,0 Z M0,0 C2,4 6,8 4,10 C0,11 -2,6 0,0 Z"), shade(new SolidColorBrush(wing)), shade(new SolidColorBrush(edge)), 0.8);
            Add(set, Geometry.Parse("M0,0 C-1,-4 -5,-7 -6,-5 C-6,-2 -3,-1 0,0 Z M0,0 C-1,4 -5,7 -6,5 C-6,2 -3,1 0,0 Z"), shade(new SolidColorBrush(wing)), shade(new SolidColorBrush(edge)), 0.8);
            foreach (var dot in new[] { new Point(3.4, -8.4), new Point(3.4, 8.4), new Point(-4.4, -4.6), new Point(-4.4, 4.6) })
                Add(set, new EllipseGeometry(dot, 0.9, 0.9), shade(new SolidColorBrush(spot)));
            c.Children.Add(set);
            // The list gathers every wing set the drawing callback creates, so each one flaps.
            wingsets.Add(set);
            Add(c, Geometry.Parse("M-4,0 L3.4,0"), null, shade(new SolidColorBrush(edge)), 1.2);
            Add(c, Geometry.Parse("M3.4,0 L6,-2 M3.4,0 L6,2"), null, shade(new SolidColorBrush(edge)), 0.4);
        }, 22, 0.18, 1.3);
        // Each beat closes the wings to 0.15 in 0.11 s and opens them again, 0.22 s in all.
        // Sharing one timeline keeps every set in step.
        var flap = new DoubleAnimation(1, 0.15, TimeSpan.FromSeconds(0.11))
            { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever };
        Timeline.SetDesiredFrameRate(flap, 30);
        foreach (var set in wingsets)
            ((ScaleTransform)set.RenderTransform).BeginAnimation(ScaleTransform.ScaleYProperty, flap);
        canvas.Opacity = 0;
        return canvas;
    }
}
