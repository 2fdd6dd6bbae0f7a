/*
 * Plays one looping round of a girder-and-barrel scene on a canvas that sits over open ground. The
 * girders and ladders are drawn as frozen stream geometries. The climber's route and each barrel's
 * route are built as timed lists of legs, all measured in seconds from the start of the round. The
 * two routes are then sampled against each other to find the moments when the climber must jump.
 * Keyframe animations for the ape, the barrels, the climber, the sounds and the scene's own
 * opacity are all started against that shared clock. When the closing opacity animation completes,
 * the next round is scheduled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IslandGolf.Services;

namespace IslandGolf;

public partial class GameWindow : Window
{
    void PlayGirders(Canvas scene)
    {
        // A previous round leaves its opacity animation attached to the scene. Passing null
        // removes it, so the local Opacity of 1 can take effect again.
        scene.Children.Clear();
        scene.BeginAnimation(OpacityProperty, null);
        scene.Opacity = 1;
        var ground = OpenGround(110);
        // When OpenGround finds no free spot, nothing is drawn and the round is retried after 15
        // seconds.
        if (ground is not { } centre)
        {
            After(scene, TimeSpan.FromSeconds(15), () => PlayGirders(scene));
            return;
        }
        // Places the scene's top-left corner 90 units left of and 75 units above the open point.
        Canvas.SetLeft(scene, centre.X - 90);
        Canvas.SetTop(scene, centre.Y - 75);
        var girderStroke = Frozen(Color.FromRgb(255, 46, 90));
        var ladderStroke = Frozen(Color.FromRgb(60, 224, 255));
        for (var girder = 0; girder < 4; girder++)
        {
            var (x0, x1) = GirderSpans[girder];
            var strokes = new StreamGeometry();
            using (var context = strokes.Open())
            {
                foreach (var bevel in new[] { 0d, 5 })
                {
                    context.BeginFigure(new(x0, GirderY(girder, x0) + bevel), false, false);
                    context.LineTo(new(x1, GirderY(girder, x1) + bevel), true, false);
                }
                // Draws a zigzag between the two lines every 4 units. Odd segments touch the lower
                // line and even ones the upper, so x0+4 lands at +5, x0+8 at 0, and so on.
                context.BeginFigure(new(x0, GirderY(girder, x0)), false, false);
                var segment = 0;
                for (var x = x0 + 4; x <= x1; x += 4) context.LineTo(new(x, GirderY(girder, x) + ((++segment) % 2 == 1 ? 5 : 0)), true, false);
            }
            strokes.Freeze();
            scene.Children.Add(new System.Windows.Shapes.Path { Data = strokes, Stroke = girderStroke, StrokeThickness = 1.3 });
        }
        // The rails stand 4 units either side of ladderX. They run from the lower edge of the
        // girder above (+5) down to the top of lowGirder. Rungs are placed every 5 units, starting
        // 3 below the top, while they stay above the bottom.
        foreach (var (lowGirder, ladderX) in Ladders)
        {
            var top = GirderY(lowGirder - 1, ladderX) + 5;
            var bottom = GirderY(lowGirder, ladderX);
            var strokes = new StreamGeometry();
            using (var context = strokes.Open())
            {
                foreach (var side in new[] { -4d, 4 })
                {
                    context.BeginFigure(new(ladderX + side, top), false, false);
                    context.LineTo(new(ladderX + side, bottom), true, false);
                }
                for (var y = top + 3; y < bottom; y += 5)
                {
                    context.BeginFigure(new(ladderX - 4, y), false, false);
                    context.LineTo(new(ladderX + 4, y), true, false);
                }
            }
            strokes.Freeze();
            scene.Children.Add(new System.Windows.Shapes.Path { Data = strokes, Stroke = ladderStroke, StrokeThickness = 1.2 });
        }
        // The climber's route starts at 1 second. Each helper appends legs and advances t by ref,
        // so the calls must stay in this order: girder 3, then up to 2, 1 and finally 0. The
        // impact time is the moment the route ends.
        var climb = new List<Leg>();
        double t = 1;
        WalkAlong(3, 8, 140, ref t, climb);
        ClimbLadder(3, 140, ref t, climb);
        WalkAlong(2, 140, 50, ref t, climb);
        ClimbLadder(2, 50, ref t, climb);
        WalkAlong(1, 50, 120, ref t, climb);
        ClimbLadder(1, 120, ref t, climb);
        WalkAlong(0, 120, 50, ref t, climb);
        var impact = t;
        var end = impact + 2.2;
        var rolls = new List<List<Leg>>();
        // Barrels are launched from 1.2 s up to 1.5 s before impact, with random gaps of 1.8 to 3
        // s. Each one rolls across a girder and drops to the next, from girder 0 down to girder 3,
        // and leaves at x = -10.
        for (var spot = 1.2; spot < impact - 1.5; spot += Pick(1.8, 3))
        {
            var roll = new List<Leg>();
            double rt = spot;
            RollAlong(0, 46, 172, ref rt, roll);
            DropDown(1, 172, ref rt, roll);
            RollAlong(1, 172, 8, ref rt, roll);
            DropDown(2, 8, ref rt, roll);
            RollAlong(2, 8, 172, ref rt, roll);
            DropDown(3, 172, ref rt, roll);
            RollAlong(3, 172, -10, ref rt, roll);
            rolls.Add(roll);
        }
        var strikes = new List<double>();
        // Samples every 0.02 s. Samples within 0.5 s of the last strike are skipped, and so are
        // samples where LevelAt gives a negative level for the climber.
        for (double leap = 1; leap < impact; leap += 0.02)
        {
            if (strikes.Count > 0 && leap < strikes[^1] + 0.5) continue;
            var level = LevelAt(climb, leap);
            if (level < 0) continue;
            var spot = PlaceAt(climb, leap).X;
            foreach (var roll in rolls)
            {
                // A strike needs a barrel on the same level, within 20 units, whose gap 0.05 s
                // later is smaller than it is now. For example, a gap of -15 that becomes -10
                // counts as a closing barrel. Only one strike is recorded per sample.
                if (LevelAt(roll, leap) != level) continue;
                var gap = PlaceAt(roll, leap).X - spot;
                var progress = PlaceAt(roll, leap + 0.05).X - PlaceAt(climb, leap + 0.05).X;
                if (Math.Abs(gap) < 20 && Math.Abs(progress) < Math.Abs(gap)) { strikes.Add(leap); break; }
            }
        }
        // Two standing barrels are stacked at x = 6 on girder 0, 10 units apart.
        for (var index = 0; index < 2; index++)
        {
            var barrelCanvas = new Canvas();
            barrelCanvas.Children.Add(new System.Windows.Shapes.Path { Data = BarrelStanding, Fill = Frozen(Color.FromRgb(210, 120, 42)) });
            barrelCanvas.Children.Add(new System.Windows.Shapes.Path { Data = BarrelBands, Fill = Frozen(Color.FromRgb(122, 58, 16)) });
            Canvas.SetLeft(barrelCanvas, 6);
            Canvas.SetTop(barrelCanvas, GirderY(0, 6) - 5 - index * 10);
            scene.Children.Add(barrelCanvas);
        }
        var kong = new Canvas();
        Canvas.SetLeft(kong, 27);
        Canvas.SetTop(kong, GirderY(0, 27) - 12);
        var apeLayers = ApeFur.Select(geometry => new System.Windows.Shapes.Path { Data = geometry, Fill = Frozen(Color.FromRgb(176, 90, 26)) }).ToArray();
        kong.Children.Add(apeLayers[0]);
        kong.Children.Add(apeLayers[1]);
        kong.Children.Add(new System.Windows.Shapes.Path { Data = ApeFace, Fill = Frozen(Color.FromRgb(240, 192, 144)) });
        kong.Children.Add(new System.Windows.Shapes.Path { Data = ApeEyes, Fill = Frozen(Color.FromRgb(16, 16, 16)) });
        scene.Children.Add(kong);
        // Layer 1 of the ape becomes visible 0.4 s before each barrel's first leg begins and hides
        // when that leg starts. After impact it blinks every 0.3 s, showing for 0.15 s each time,
        // until the end.
        var hop = new DoubleAnimationUsingKeyFrames();
        hop.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        foreach (var roll in rolls)
        {
            hop.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(roll[0].T0 - 0.4))));
            hop.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(roll[0].T0))));
        }
        for (var flash = impact; flash < end; flash += 0.3)
        {
            hop.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(flash))));
            hop.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(flash + 0.15))));
        }
        apeLayers[1].BeginAnimation(OpacityProperty, hop);
        // Layer 0 is driven by Opposite(hop), derived from layer 1's timeline.
        apeLayers[0].BeginAnimation(OpacityProperty, Opposite(hop));
        foreach (var roll in rolls)
        {
            var barrelCanvas = new Canvas();
            barrelCanvas.Children.Add(new System.Windows.Shapes.Path { Data = BarrelBody, Fill = Frozen(Color.FromRgb(210, 120, 42)) });
            barrelCanvas.Children.Add(new System.Windows.Shapes.Path { Data = BarrelHoop, Fill = Frozen(Color.FromRgb(122, 58, 16)), RenderTransform = new ScaleTransform() });
            var hoop = barrelCanvas.Children[1];
            // The barrel is lifted by 5.6 units so that its base sits on the girder line.
            barrelCanvas.RenderTransform = new TranslateTransform(0, -5.6);
            scene.Children.Add(barrelCanvas);
            Move(barrelCanvas, roll);
            // Each barrel is shown only from the start of its first leg to the end of its last.
            ShowBetween(barrelCanvas, roll[0].T0, roll[^1].T1);
            // The hoop's ScaleX holds 1 for 0.12 s and then -1 for 0.12 s, repeating every 0.24 s.
            var spin = new DoubleAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever };
            spin.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            spin.KeyFrames.Add(new DiscreteDoubleKeyFrame(-1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.12))));
            spin.KeyFrames.Add(new DiscreteDoubleKeyFrame(-1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.24))));
            ((ScaleTransform)hoop.RenderTransform).BeginAnimation(ScaleTransform.ScaleXProperty, spin);
        }
        var player = new Canvas();
        // The art carries two transforms. The ScaleTransform flips the facing, and the
        // TranslateTransform holds the -8.1 lift that the jumps animate.
        var playerArt = new Canvas
        {
            RenderTransform = new TransformGroup
            {
                Children = { new ScaleTransform(1, 1), new TranslateTransform(0, -8.1) },
            },
        };
        playerArt.Children.Add(new System.Windows.Shapes.Path { Data = JumpmanBlue, Fill = Frozen(Color.FromRgb(48, 80, 255)) });
        playerArt.Children.Add(new System.Windows.Shapes.Path { Data = JumpmanRed, Fill = Frozen(Color.FromRgb(255, 48, 48)) });
        playerArt.Children.Add(new System.Windows.Shapes.Path { Data = JumpmanSkin, Fill = Frozen(Color.FromRgb(255, 200, 144)) });
        var legs = JumpmanLegs.Select(geometry => new System.Windows.Shapes.Path { Data = geometry, Fill = Frozen(Color.FromRgb(138, 74, 26)) }).ToArray();
        playerArt.Children.Add(legs[0]);
        playerArt.Children.Add(legs[1]);
        player.Children.Add(playerArt);
        scene.Children.Add(player);
        Move(player, climb);
        ShowBetween(player, 1, end);
        // Legs[1] is visible for 0.15 s out of every 0.3 s, and legs[0] is driven by
        // Opposite(stride).
        var stride = new DoubleAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever };
        stride.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        stride.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.15))));
        stride.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.3))));
        legs[1].BeginAnimation(OpacityProperty, stride);
        legs[0].BeginAnimation(OpacityProperty, Opposite(stride));
        var bodySegments = ((TransformGroup)playerArt.RenderTransform).Children;
        var face = new DoubleAnimationUsingKeyFrames();
        // At the start of each leg the art faces right (1) when the leg's end X is at or beyond
        // its start X, and is mirrored (-1) otherwise. Legs with no change in X therefore face
        // right.
        foreach (var leg in climb) face.KeyFrames.Add(new DiscreteDoubleKeyFrame(leg.P1.X >= leg.P0.X ? 1 : -1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(leg.T0))));
        ((ScaleTransform)bodySegments[0]).BeginAnimation(ScaleTransform.ScaleXProperty, face);
        var squash = new DoubleAnimationUsingKeyFrames();
        squash.KeyFrames.Add(new DiscreteDoubleKeyFrame(-8.1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        // Each jump rises 13 units in 0.22 s and returns by 0.45 s. Strikes are kept at least 0.5
        // s apart, so the jumps never overlap.
        foreach (var leap in strikes)
        {
            squash.KeyFrames.Add(new DiscreteDoubleKeyFrame(-8.1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(leap))));
            squash.KeyFrames.Add(new LinearDoubleKeyFrame(-21.1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(leap + 0.22))));
            squash.KeyFrames.Add(new LinearDoubleKeyFrame(-8.1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(leap + 0.45))));
        }
        ((TranslateTransform)bodySegments[1]).BeginAnimation(TranslateTransform.YProperty, squash);
        // The jump sounds line up with the strike times, and the pound sound with the impact.
        foreach (var leap in strikes) BackdropSound("Retro", SoundEffects.Kind.Jump, TimeSpan.FromSeconds(leap), 0.15);
        BackdropSound("Retro", SoundEffects.Kind.Pound, TimeSpan.FromSeconds(impact), 0.35);
        var collapse = new DoubleAnimationUsingKeyFrames();
        // The scene blinks in over the first 0.3 s and stays visible until the end. It then blinks
        // out, finishing hidden at end + 0.3.
        foreach (var (stamp, shown) in new[] { (0.0, 0), (0.1, 1), (0.2, 0), (0.3, 1), (end, 1), (end + 0.1, 0), (end + 0.2, 1), (end + 0.3, 0) })
            collapse.KeyFrames.Add(new DiscreteDoubleKeyFrame(shown, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(stamp))));
        // Each new round starts a random 40 to 80 seconds after this one has faded out.
        collapse.Completed += (_, _) => After(scene, TimeSpan.FromSeconds(Pick(40, 80)), () => PlayGirders(scene));
        scene.BeginAnimation(OpacityProperty, collapse);

        // Returns a uniform value from low up to, but not including, high, taken from the shared
        // _birdRandom.
        double Pick(double low, double high) => low + _birdRandom.NextDouble() * (high - low);
    }
}
