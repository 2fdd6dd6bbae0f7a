/*
 * Animates one pod of swimming shapes on the whale layer and keeps re-running itself through
 * animation Completed handlers. Each run searches the camera view for a straight 320-unit route
 * whose start, middle and end are open water. It turns the pod to that bearing and slides it along
 * the route, while each dolphin shape in turn fades in, swells and sinks back, leaving a ripple
 * ring. When the slide ends, the next run is scheduled after a random 4–10 s pause; if no route is
 * found, a 4 s do-nothing animation retries instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using IslandGolf.Services;

namespace IslandGolf;

public partial class GameWindow
{
    /// <summary>
    /// The pod's children must alternate ripple Ellipse and dolphin Canvas, one pair per PodPlaces
    /// entry. The pod needs a RotateTransform, each dolphin a TransformGroup of Scale then
    /// Translate, and each ripple a ScaleTransform, or the casts below throw.
    /// </summary>
    void SwimPod(System.Windows.Controls.Canvas pod, TimeSpan delay)
    {
        // Every scheduled rerun passes through here, so clearing the flag or detaching the pod
        // ends the loop at the next Completed callback.
        if (!_whalesSwimming || pod.Parent != WhaleLayer)
            return;

        // Falls back to the full screen when no camera view is set.
        var view = _gameVm.CameraView ?? new Rect(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight);

        // Pick a journey across open water.
        (Point start, double angle, Vector direction)? journey = null;
        // Makes at most 40 random tries; journey stays null if none of them fits.
        for (var attempt = 0; attempt < 40 && journey is null; attempt++)
        {
            var p = new Point(
                _gameVm.RandomInRange(view.Left + 60, view.Right - 60),
                _gameVm.RandomInRange(view.Top + 60, view.Bottom - 60));
            var a = _gameVm.RandomInRange(0, 360);
            // Angle 0 gives (0, -1), straight up the screen, and a = 90 gives (1, 0), so angles
            // turn clockwise, as WPF rotations do; the same angle is put on the pod's
            // RotateTransform.
            var dir = new Vector(Math.Sin(a * Math.PI / 180), -Math.Cos(a * Math.PI / 180));
            var end = p + dir * 320;
            // The end must stay inside the view, and three 50-unit probes check the start, the
            // midpoint and the end.
            if (view.Contains(end) && _gameVm.IsOpenWater(p, 50) && _gameVm.IsOpenWater(p + dir * 320 / 2, 50) && _gameVm.IsOpenWater(end, 50))
                journey = (p, a, dir);
        }
        // The first dolphin shape, used here only to carry the retry timer.
        var body = pod.Children[1];
        if (journey is not { } route)
        {
            // Animating opacity from 0 to 0 shows nothing; it just waits 4 s after delay, then its
            // Completed handler retries at once.
            var fade = new DoubleAnimation(0, 0, At(4)) { BeginTime = delay };
            fade.Completed += (_, _) => SwimPod(pod, TimeSpan.Zero);
            body.BeginAnimation(UIElement.OpacityProperty, fade);
            return;
        }
        var (start, journeyAngle, journeyDir) = route;
        // For dolphin i and leap k, a leap begins at i·0.35 + k·1.8 s and lands 1.3 s later.
        // Shapes therefore follow each other 0.35 s apart and stay hidden for 0.5 s between leaps.
        const double leapTime = 1.8, betweenLeaps = 1.3, riseFall = 0.35, easeOut = 0.35;

        // Dolphins pull out of the depths.
        BackdropSound("Ocean", SoundEffects.Kind.Dolphin, delay + At(0.2), 0.35);
        // Timed to the first shape's first landing (i = 0, k = 0 lands at 1.3 s).
        BackdropSound("Ocean", SoundEffects.Kind.PodSplash, delay + At(betweenLeaps), 0.15);

        // The pod glides across to the far side on its own animation, bearing steady.
        var total = At(riseFall * (PodPlaces.Length - 1) + leapTime * 3 + betweenLeaps + 0.8);
        ((System.Windows.Media.RotateTransform)pod.RenderTransform).Angle = journeyAngle;
        // total runs 0.8 s past the landing of the last shape's leap with k = 3. With three places
        // it is 0.7 + 5.4 + 1.3 + 0.8 = 8.2 s.
        var slide = new DoubleAnimation(start.X, start.X + journeyDir.X * 320, total) { BeginTime = delay };
        // Only this animation reschedules the method; the Top slide lasts as long and has no
        // handler.
        slide.Completed += (_, _) => SwimPod(pod, TimeSpan.FromSeconds(BirdBetween(4d, 10d)));
        pod.BeginAnimation(Canvas.LeftProperty, slide);
        pod.BeginAnimation(Canvas.TopProperty, new DoubleAnimation(start.Y, start.Y + journeyDir.Y * 320, total) { BeginTime = delay });

        // Each shape breaks the surface up at its place in the column, arcs over the pod, and goes
        // back down; the water only darkens over it, never holding anything up.
        for (var i = 0; i < PodPlaces.Length; i++)
        {
            // Index i owns children 2i (ripple) and 2i+1 (dolphin).
            var wave = (Ellipse)pod.Children[i * 2];
            var dolphin = (System.Windows.Controls.Canvas)pod.Children[i * 2 + 1];
            // All five timelines share delay as BeginTime, so every key time below is measured
            // from the same moment as the slide.
            var jump = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
            var surface = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
            var shade = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
            var ripple = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
            var nose = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
            // Dolphin and ripple both start at opacity 0, hidden until their first leap.
            foreach (var frames in new[] { jump, shade })
                frames.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(0))));
            surface.KeyFrames.Add(new LinearDoubleKeyFrame(0.75, KeyTime.FromTimeSpan(At(0))));    // small while below
            ripple.KeyFrames.Add(new LinearDoubleKeyFrame(0.3, KeyTime.FromTimeSpan(At(0))));
            nose.KeyFrames.Add(new DiscreteDoubleKeyFrame(20, KeyTime.FromTimeSpan(At(0))));

            for (var k = 0; k < Leaps; k++)                            // four leaps
            {
                // Example: i = 1, k = 0 gives at = 0.35 and arcStart = 1.65. The shape is fully
                // visible from 0.7 to 1.3 s and gone at 1.65 s.
                var at = i * riseFall + k * leapTime;                  // this porpoise's turn to surface and leap
                var arcStart = at + betweenLeaps;                      // their leap
                jump.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(at))));
                jump.KeyFrames.Add(new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(At(at + easeOut)), new SineEase { EasingMode = EasingMode.EaseOut }));
                jump.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(At(arcStart - easeOut))));
                jump.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(arcStart)), new SineEase { EasingMode = EasingMode.EaseIn }));
                nose.KeyFrames.Add(new DiscreteDoubleKeyFrame(20, KeyTime.FromTimeSpan(At(at))));                          // nose up in the arc
                // Across the visible span the shape moves from 20 to -20 along its own Y axis. The
                // discrete key at the next leap's start snaps it back to 20.
                nose.KeyFrames.Add(new LinearDoubleKeyFrame(-20, KeyTime.FromTimeSpan(At(arcStart))));                     // nose down landing
                surface.KeyFrames.Add(new LinearDoubleKeyFrame(0.75, KeyTime.FromTimeSpan(At(at))));                       // lifts through the white, one at a time
                // Scale peaks at 1.2 halfway through the 1.3 s span, 0.65 s after at.
                surface.KeyFrames.Add(new EasingDoubleKeyFrame(1.2, KeyTime.FromTimeSpan(At(at + betweenLeaps / 2)), new SineEase { EasingMode = EasingMode.EaseOut })); // breaking the surface
                surface.KeyFrames.Add(new EasingDoubleKeyFrame(0.75, KeyTime.FromTimeSpan(At(arcStart)), new SineEase { EasingMode = EasingMode.EaseIn }));                // back down
                // Holding 0 until 0.05 s before landing makes the rise to 0.9 almost instant at
                // arcStart.
                shade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(arcStart - 0.05))));               // in the clear on the arc
                shade.KeyFrames.Add(new LinearDoubleKeyFrame(0.9, KeyTime.FromTimeSpan(At(arcStart))));           // shaded again on landing
                shade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(arcStart + 0.6))));                // then fades
                ripple.KeyFrames.Add(new LinearDoubleKeyFrame(0.3, KeyTime.FromTimeSpan(At(arcStart))));
                // From 0.6 s after a landing until the next landing, the ring shrinks back toward
                // 0.3. Its opacity is 0 by then, so this is not seen.
                ripple.KeyFrames.Add(new EasingDoubleKeyFrame(1.3, KeyTime.FromTimeSpan(At(arcStart + 0.6)), new QuadraticEase { EasingMode = EasingMode.EaseOut }));
            }
            dolphin.BeginAnimation(UIElement.OpacityProperty, jump);
            var turn = (System.Windows.Media.TransformGroup)dolphin.RenderTransform;
            var scale = (System.Windows.Media.ScaleTransform)turn.Children[0];
            scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, surface);
            // ScaleX and ScaleY get the same key frames; Y uses a copy of the timeline.
            scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, surface.Clone());
            ((System.Windows.Media.TranslateTransform)turn.Children[1]).BeginAnimation(System.Windows.Media.TranslateTransform.YProperty, nose);

            wave.BeginAnimation(UIElement.OpacityProperty, shade);
            var waveScale = (System.Windows.Media.ScaleTransform)wave.RenderTransform;
            waveScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, ripple);
            waveScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, ripple.Clone());
        }

        // Turns seconds into a TimeSpan, so key times can be written as plain numbers.
        static TimeSpan At(double seconds) => TimeSpan.FromSeconds(seconds);
    }
}
