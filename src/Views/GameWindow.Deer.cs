/*
 * Builds the deer and peacock sprites and runs the deer's cycle of resting on open ground. Rest
 * places a sprite at a spot from OpenGround and turns it with Face. It then loops head-turn and
 * tail-flick rotations for the length of the stay and fades opacity in and out. The fade's
 * Completed handler calls Rest again after a new delay, so the cycle continues until EdenHere
 * returns false or no animation completes. MakeDeer and MakePeacock draw through WithShadow and
 * return sprites at opacity 0 with a Walker tag, so they stay hidden until an animation shows
 * them.
 */
using System;
using System.Linq;

namespace IslandGolf;

public partial class GameWindow
{
    /// <summary>
    /// delay is the BeginTime of every animation started here, so nothing visible changes until it
    /// has passed; each later call gets a delay from BirdBetween(5, 15).
    /// </summary>
    private void Rest(System.Windows.Controls.Canvas pair, TimeSpan delay)
    {
        // Off to lie down somewhere else after a while.
        void RestAgain(System.Windows.Controls.Canvas pair) => Rest(pair, TimeSpan.FromSeconds(BirdBetween(5, 15)));

        // This is the only way the cycle ends: returning here schedules no further call.
        if (!EdenHere(pair, EdenLayer)) return;
        var spot = OpenGround(60);
        // When OpenGround finds no spot, a 0-to-0 opacity animation lasting 10 seconds keeps the
        // sprite hidden and serves as a timer. Its Completed handler tries again, so a failed
        // search waits delay plus 10 seconds before the next attempt.
        if (spot is null)
        {
            var gone = new System.Windows.Media.Animation.DoubleAnimation(0, 0, TimeSpan.FromSeconds(10))
            {
                BeginTime = delay,
            };
            gone.Completed += (_, _) => RestAgain(pair);
            pair.BeginAnimation(OpacityProperty, gone);
            return;
        }

        // The sprite is moved while its opacity is still 0, so the jump is never seen.
        System.Windows.Controls.Canvas.SetLeft(pair, spot.Value.X);
        System.Windows.Controls.Canvas.SetTop(pair, spot.Value.Y);
        // Face also clears any rotation animation left on its turns, so the new heading takes
        // effect.
        Face(pair, BirdBetween(0, 360));

        // time is the length of the stay: how long the head and tail loops repeat and how long the
        // fade holds at full opacity.
        var time = System.TimeSpan.FromSeconds(BirdBetween(120, 200));
        // Rest expects the second child to be a canvas whose last two children are canvases with a
        // RotateTransform each; otherwise the casts throw InvalidCastException.
        var lit = (System.Windows.Controls.Canvas)pair.Children[1];
        var headTurn = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames
        {
            BeginTime = delay,
            RepeatBehavior = new System.Windows.Media.Animation.RepeatBehavior(time),
        };
        // One head cycle lasts 24 seconds: still for 5 s, turned 28° by 6 s and held to 9 s, back
        // by 10 s, turned to -22° by 17 s and held to 19 s, back by 20 s, then still until 24 s.
        // With time at 150 s it plays about 6.25 times.
        foreach (var (seconds, turn) in new (double, double)[]
                 {
                     (0, 0), (5, 0), (6, 28), (9, 28),
                     (10, 0), (16, 0), (17, -22), (19, -22), (20, 0),
                     (24, 0),
                 })
        {
            headTurn.KeyFrames.Add(new System.Windows.Media.Animation.EasingDoubleKeyFrame(
                turn,
                System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(seconds)),
                new System.Windows.Media.Animation.SineEase()));
        }
        // Capping the rate at 15 frames per second lowers rendering cost for a slow, eased motion.
        System.Windows.Media.Animation.Timeline.SetDesiredFrameRate(headTurn, 15);
        var head = (System.Windows.Controls.Canvas)lit.Children[^2];
        ((System.Windows.Media.RotateTransform)head.RenderTransform)
            .BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, headTurn);

        var tailFlick = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames
        {
            BeginTime = delay,
            RepeatBehavior = new System.Windows.Media.Animation.RepeatBehavior(time),
        };
        // One tail cycle lasts 7.5 seconds: still for 3 s, a quick flick to 30° and -8° within 1.1
        // s, then still again.
        foreach (var (seconds, angle) in new (double, double)[]
                 {
                     (0, 0), (3, 0), (3.3, 30), (3.7, -8), (4.1, 0), (7.5, 0),
                 })
        {
            tailFlick.KeyFrames.Add(new System.Windows.Media.Animation.EasingDoubleKeyFrame(
                angle,
                System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(seconds)),
                new System.Windows.Media.Animation.SineEase()));
        }
        System.Windows.Media.Animation.Timeline.SetDesiredFrameRate(tailFlick, 15);
        var tail = (System.Windows.Controls.Canvas)lit.Children[^1];
        ((System.Windows.Media.RotateTransform)tail.RenderTransform)
            .BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, tailFlick);

        // Opacity goes from 0 to 1 over 2 s, holds until time, and falls back to 0 over 2 s. With
        // delay 10 s and time 150 s, the sprite is fully shown from 12 s to 160 s and hidden at
        // 162 s. This timeline has no repeat, so it alone decides when the stay ends.
        var fade = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames { BeginTime = delay };
        fade.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.Zero)));
        fade.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(1, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2))));
        fade.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(1, System.Windows.Media.Animation.KeyTime.FromTimeSpan(time)));
        fade.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(time + TimeSpan.FromSeconds(2))));
        // Restarting from the fade's Completed handler places the next rest only after the sprite
        // has faded out.
        fade.Completed += (_, _) => RestAgain(pair);
        pair.BeginAnimation(OpacityProperty, fade);
    }


    /// <summary>Turns a sprite drawn with its shadow to face a heading, shadow and all.</summary>
    private static void Face(System.Windows.Controls.Canvas sprite, double heading)
    {
        foreach (var turn in Turns(sprite))
        {
            // Clearing the animation first is needed because an active animation would override
            // the local Angle value set next.
            turn.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, null);
            turn.Angle = heading;
        }
    }

    //  Other shapes ──────────────────────────────────────────────────────

    private System.Windows.Controls.Canvas MakeDeer(bool stag)
    {
        // A separate generator seeded from _birdRandom gives each deer its own spot pattern.
        var random = new System.Random(_birdRandom.Next());
        // The spots are drawn here, outside the drawing callback, so the callback always uses this
        // fixed list. x falls in [-10, 8) and y in [-4, 4); a draw of 0.5 for both gives (-1, 0).
        var spots = Enumerable.Range(0, 10)
            .Select(_ => new System.Windows.Point(
                -10 + random.NextDouble() * 18, (random.NextDouble() - 0.5) * 8))
            .ToList();
        var sprite = WithShadow((c, shade) =>
        {
            // The deer is drawn along the x axis with the nose toward +x: rump patch and tail at
            // the left, body centred at -1, head from about 9.4 to 28.4.
            Add(c, new System.Windows.Media.EllipseGeometry(new System.Windows.Point(-13, 0), 4, 4.6), shade(Solid(240, 232, 216)), null);
            Add(c, System.Windows.Media.Geometry.Parse("M-17,0 L-19.5,0"), null, shade(Solid(74, 48, 28)), 1.6);
            Add(c, new System.Windows.Media.EllipseGeometry(new System.Windows.Point(-1, 0), 15, 6.6), shade(Solid(168, 98, 44)), shade(Solid(106, 60, 24)), 0.6);
            Add(c, System.Windows.Media.Geometry.Parse("M-14,0 C-6,-1 4,-1 12,0"), null, shade(Solid(122, 66, 26)), 1.6);
            foreach (var spot in spots)
            {
                Add(c, new System.Windows.Media.EllipseGeometry(spot, 0.9, 0.9), shade(Solid(246, 238, 220)), null);
            }
            // Scale 1,1 leaves the head unchanged; the centre at x = 11 means any later scaling
            // pivots at the neck.
            var head = new System.Windows.Controls.Canvas
            {
                RenderTransform = new System.Windows.Media.ScaleTransform(1, 1, 11, 0),
            };
            Add(head, new System.Windows.Media.EllipseGeometry(new System.Windows.Point(15, 0), 5.6, 3.4), shade(Solid(160, 92, 40)), null);
            Add(head, System.Windows.Media.Geometry.Parse("M18,-3.2 C22,-3.6 26,-1.6 27.4,0 C26,1.6 22,3.6 18,3.2 Z"), shade(Solid(176, 106, 50)), shade(Solid(106, 60, 24)), 0.5);
            Add(head, new System.Windows.Media.EllipseGeometry(new System.Windows.Point(27.2, 0), 1.2, 1.2), shade(Solid(42, 26, 16)), null);
            Add(head, new System.Windows.Media.EllipseGeometry(new System.Windows.Point(19.6, -4.4), 2.6, 1.3), shade(Solid(154, 88, 38)), null);
            Add(head, new System.Windows.Media.EllipseGeometry(new System.Windows.Point(19.6, 4.4), 2.6, 1.3), shade(Solid(154, 88, 38)), null);
            if (stag)
            {
                // Antlers are two mirrored branches, one at negative y and one at positive y.
                Add(head, System.Windows.Media.Geometry.Parse("M20.4,-2 C19,-7 17,-10 13,-12 M18.6,-7 L22,-10 M16,-10.6 L17,-14 M20.4,2 C19,7 17,10 13,12 M18.6,7 L22,10 M16,10.6 L17,14"), null, shade(Solid(200, 180, 142)), 1.3);
            }
            c.Children.Add(head);
        }, 8, 0.28, 1.4);
        sprite.Tag = new Walker { At = new System.Windows.Point(double.NaN, double.NaN) };
        // The sprite starts hidden; Rest's fade is what brings it into view.
        sprite.Opacity = 0;
        return sprite;
    }

    private static System.Windows.Controls.Canvas MakePeacock()
    {
        var bird = WithShadow((c, shade) =>
        {
            // The trail opens behind it.
            var trail = new System.Windows.Controls.Canvas
            {
                RenderTransform = new System.Windows.Media.ScaleTransform(0, 0, -4, 0),
            };
            // The trail canvas starts at scale 0 around (-4, 0), so the fan is invisible until its
            // scale is raised. The fan is a half disc of radius 46 behind the base point, sweeping
            // from (-4, -46) through (-50, 0) to (-4, 46).
            var fan = System.Windows.Media.Geometry.Parse("M-4,0 L-4,-46 A46,46 0 0 0 -4,46 Z");
            Add(trail, fan, shade(new System.Windows.Media.RadialGradientBrush(
                    System.Windows.Media.Color.FromRgb(46, 106, 48),
                    System.Windows.Media.Color.FromRgb(138, 138, 42))
                {
                    Center = new System.Windows.Point(1, 0.5), GradientOrigin = new System.Windows.Point(1, 0.5),
                    RadiusX = 1, RadiusY = 0.5,
                }), shade(Solid(90, 96, 32)), 0.6);
            // Nineteen feathers are spaced 10° apart from π/2 to 3π/2, so each tip lies on the -x
            // side at radius 41. For example, i = 0 gives (-4, 41), i = 9 gives (-45, 0) and i =
            // 18 gives (-4, -41). Each tip gets four concentric eye rings.
            for (var i = 0; i <= 18; i++)
            {
                var angle = Math.PI / 2 + i * Math.PI / 18;
                var tip = new System.Windows.Point(-4 + Math.Cos(angle) * 41, Math.Sin(angle) * 41);
                Add(trail, new System.Windows.Media.LineGeometry(new System.Windows.Point(-4, 0), tip), null, shade(Solid(154, 138, 58)), 0.5);
                Add(trail, new System.Windows.Media.EllipseGeometry(tip, 3.8, 3.8), shade(Solid(184, 138, 42)), null);
                Add(trail, new System.Windows.Media.EllipseGeometry(tip, 2.8, 2.8), shade(Solid(42, 154, 106)), null);
                Add(trail, new System.Windows.Media.EllipseGeometry(tip, 1.8, 1.8), shade(Solid(26, 74, 200)), null);
                Add(trail, new System.Windows.Media.EllipseGeometry(tip, 0.8, 0.8), shade(Solid(16, 20, 48)), null);
                // The even feathers add a second, smaller eye at radius 28, turned 5° further,
                // which makes ten inner eyes in all.
                if (i % 2 == 0)
                {
                    var inner = new System.Windows.Point(-4 + Math.Cos(angle + 5 * Math.PI / 180) * 28,
                        Math.Sin(angle + 5 * Math.PI / 180) * 28);
                    Add(trail, new System.Windows.Media.EllipseGeometry(inner, 2.6, 2.6), shade(Solid(184, 138, 42)), null);
                    Add(trail, new System.Windows.Media.EllipseGeometry(inner, 1.6, 1.6), shade(Solid(26, 74, 200)), null);
                }
            }
            // The closed train lies behind the bird from x = -4 to -50, with four blue spots along
            // its centre.
            var body = new System.Windows.Controls.Canvas();
            Add(body, System.Windows.Media.Geometry.Parse("M-4,-3 C-20,-5 -40,-3 -50,0 C-40,3 -20,5 -4,3 Z"), shade(new System.Windows.Media.LinearGradientBrush(
                System.Windows.Media.Color.FromRgb(46, 122, 52), System.Windows.Media.Color.FromRgb(154, 138, 48), 0)), shade(Solid(36, 80, 30)), 0.5);
            foreach (var x in new double[] { -16, -24, -32, -40 })
            {
                Add(body, new System.Windows.Media.EllipseGeometry(new System.Windows.Point(x, 0), 1.4, 1.4), shade(Solid(26, 74, 200)), null);
            }
            c.Children.Add(body);
            // And the head forward, taking its direction of travel.
            Add(c, new System.Windows.Media.EllipseGeometry(new System.Windows.Point(0, 0), 8, 5), shade(Solid(122, 106, 72)), shade(Solid(74, 62, 40)), 0.5);
            Add(c, System.Windows.Media.Geometry.Parse("M2,-3.4 C7,-3 11,-2 13,0 C11,2 7,3 2,3.4 Z"), shade(new System.Windows.Media.LinearGradientBrush(
                System.Windows.Media.Color.FromRgb(24, 74, 192), System.Windows.Media.Color.FromRgb(42, 154, 176), 0)), null);
            Add(c, System.Windows.Media.Geometry.Parse("M13,0 L17,0 M13.4,0 L16.4,-1.8 M13.4,0 L16.4,1.8"), null, shade(Solid(42, 90, 200)), 0.5);
            Add(c, new System.Windows.Media.EllipseGeometry(new System.Windows.Point(17, 0), 0.9, 0.9), shade(Solid(42, 154, 176)), null);
            Add(c, new System.Windows.Media.EllipseGeometry(new System.Windows.Point(16.4, -1.8), 0.7, 0.7), shade(Solid(42, 154, 176)), null);
            Add(c, new System.Windows.Media.EllipseGeometry(new System.Windows.Point(16.4, 1.8), 0.7, 0.7), shade(Solid(42, 154, 176)), null);
            // The trail is added last, so when opened it draws over the body and the head.
            c.Children.Add(trail);
        }, 6, 0.26, 1.5);
        bird.Tag = new Walker { At = new System.Windows.Point(double.NaN, double.NaN) };
        // The peacock also starts hidden until an animation raises its opacity.
        bird.Opacity = 0;
        return bird;
    }
}
