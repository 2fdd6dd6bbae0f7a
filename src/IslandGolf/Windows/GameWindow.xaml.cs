using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using IslandGolf.Models;
using IslandGolf.ViewModels;

namespace IslandGolf;

public partial class GameWindow : Window
{
    private static Canvas MakeGhost(Color color)
    {
        var ghost = new Canvas();
        var body = Geometry.Parse("M-9,9 L-9,-1 A9,9 0 0 1 9,-1 L9,9 L6,6 L3,9 L0,6 L-3,9 L-6,6 Z");
        ghost.Children.Add(new Path { Data = body, Fill = Frozen(color) });
        foreach (var side in new[] { -1, 1 })
        {
            ghost.Children.Add(new Ellipse
            {
                Width = 5.5, Height = 7, Fill = Brushes.White,
                RenderTransform = new TranslateTransform(side * 3.6 - 2.75, -5.5),
            });
            ghost.Children.Add(new Ellipse
            {
                Width = 3, Height = 3, Fill = Frozen(Color.FromRgb(32, 48, 208)),
                RenderTransform = new TranslateTransform(side * 3.6 - 0.5, -3.5),
            });
        }
        var blue = new Canvas { Opacity = 0 };
        blue.Children.Add(new Path { Data = body, Fill = Frozen(Color.FromRgb(36, 36, 255)) });
        blue.Children.Add(new Path
        {
            Data = Geometry.Parse("M-3.5,-3 h2 v2 h-2 Z M1.5,-3 h2 v2 h-2 Z"),
            Fill = Frozen(Color.FromRgb(255, 200, 160)),
        });
        blue.Children.Add(new Path
        {
            Data = Geometry.Parse("M-6,4 L-4,2.5 L-2,4 L0,2.5 L2,4 L4,2.5 L6,4"),
            Stroke = Frozen(Color.FromRgb(255, 200, 160)), StrokeThickness = 1,
        });
        ghost.Children.Add(blue);
        return ghost;
    }

    private void Chase(Canvas chase, TimeSpan delay)
    {
        After(chase, delay, () =>
        {
            var segments = new[] { (90.0, -55.0), (-65.0, -55.0), (90.0, 55.0) };

            void Move(int index)
            {
                if (index == segments.Length)
                {
                    After(chase, TimeSpan.Zero, () => chase.Opacity = 0);
                    return;
                }
                double dx, dy;
                (dx, dy) = segments[index];
                Arrive(ref dx, ref dy, GameViewModel.RoadSpeed);
                Walk(chase, dx, dy, GameViewModel.RoadSpeed, () => Move(index + 1));
            }

            Move(0);
        }, false);
    }

    private static Vector MarchAt(int beat)
    {
        int lap = beat / 7, split = beat % 7;
        return new((lap % 2 == 0 ? split : 6 - split) * 8.0,
                   lap * 12.0);
    }

    private void Invade(Canvas invasion, TimeSpan delay)
    {
        After(invasion, delay, () =>
        {
            void Next(int beat)
            {
                if (beat == PackPlaces.Length)
                {
                    var last = MarchAt(PackPlaces.Length - 1);
                    var lastLeft = PackPlaces[^1] + last;
                    double meetX = lastLeft.X - _gameVm.BallX, meetY = lastLeft.Y - _gameVm.BallY;
                    Arrive(ref meetX, ref meetY, CoyoteSpeed);
                    var meet = new Vector(meetX, meetY);
                    Walk(invasion, (last + meet).X, (last + meet).Y, CoyoteSpeed,
                        () => After(invasion, TimeSpan.FromSeconds(2), () => invasion.Opacity = 0));
                    return;
                }
                var march = MarchAt(beat);
                var left = PackPlaces[beat] + march;
                double topLeftX = left.X - _gameVm.BallX, topLeftY = left.Y - _gameVm.BallY;
                if (beat == 0)
                {
                    Arrive(ref topLeftX, ref topLeftY, RoadSpeed);
                    var start = new Point(topLeftX, topLeftY);
                    Arrive(ref topLeftX, ref topLeftY, CoyoteSpeed);
                    After(invasion, TimeSpan.Zero, () =>
                    {
                        invasion.Opacity = 1;
                        invasion.RenderTransform = new TranslateTransform(start.X, start.Y);
                    });
                    Walk(invasion, topLeftX, topLeftY, CoyoteSpeed, () => Next(beat + 1));
                    return;
                }
                Walk(invasion, march.X, march.Y, CoyoteSpeed, () => Next(beat + 1));
            }
            Next(0);
        }, false);
    }

    private void UpdateAurora()
    {
        var wanted = _gameVm.Settings.Background == "Night";
        if (wanted == _auroraOn) return;
        StopAurora();
        _auroraOn = wanted;
        var my = _auroraShowing;
        if (wanted) AuroraAfter(20 * (1 + _birdRandom.NextDouble()), my, () => LightAurora(my));
    }

    private void StopAurora()
    {
        _auroraOn = false;
        _auroraShowing++;
        ClearAurora();
    }

    private void ClearAurora()
    {
        _auroraTimer?.Stop();
        _auroraTimer = null;
        AuroraLayer.Children.Clear();
        _curtains.Clear();
    }

    // A wait you can stop, which a held timer cannot be: stopping the aurora
    // means giving up the handle, and once it is gone everything still
    // queued from that dusk must do nothing at all.
    private void AuroraAfter(double seconds, int showing, Action action)
    {
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(Math.Max(0.01, seconds)) };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            if (showing != _auroraShowing) return;
            action();
        };
        timer.Start();
    }

    private void LightAurora(int showing)
    {
        double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);

        var view = _gameVm.CameraView
                   ?? new Rect(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight);
        for (int i = 0; i < 3; i++)
        {
            var spot = new Point(
                view.Left + view.Width * (i + Between(0.25, 0.75)) / 3,
                view.Top + view.Height * Between(0.18, 0.55));
            var transform = new TransformGroup
            {
                Children =
                {
                    new TranslateTransform(-CurtainWidth / 2.0, -CurtainHeight * 0.75),
                    new ScaleTransform(
                        Between(1.1, 1.6),
                        Between(1, 1.4)),
                    new RotateTransform(Between(-22, 22)),
                },
            };
            transform.Freeze();
            var pieces = new Image[2];
            for (int half = 0; half < 2; half++)
            {
                pieces[half] = new Image
                {
                    Source = DrawCurtain(), Width = CurtainWidth, Height = CurtainHeight,
                    Opacity = 0, IsHitTestVisible = false, RenderTransform = transform,
                };
                Canvas.SetLeft(pieces[half], spot.X);
                Canvas.SetTop(pieces[half], spot.Y);
                AuroraLayer.Children.Add(pieces[half]);
            }
            _curtains.Add(new AuroraCurtain(pieces[0], pieces[1],
                Between(0.6, 0.9), i * Between(3, 6),
                Between(0, 2 * Math.PI),
                Between(7, 11), Between(13, 20)));
        }
        _auroraClock = 0;
        _auroraFadesAt = null;
        _auroraTicks.Restart();
        _auroraTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.25) };
        _auroraTimer.Tick += (_, _) => TickAurora();
        _auroraTimer.Start();
        AuroraAfter(150 * Between(1, 1.6), showing, () => FadeAurora(showing));
    }

    private BitmapSource DrawCurtain()
    {
        double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);

        double phase = Between(0, 6.3), slant = Between(0, 6.3);
        double crease = Between(0, 6.3), ragged = Between(0, 6.3);
        var drawn = new DrawingVisual();
        using (var context = drawn.RenderOpen())
        {
            const double width = CurtainWidth, height = CurtainHeight;
            const double dragon = 2.2;
            for (double x = 4; x < width - 4; x += dragon)
            {
                double share = x / width;
                double y = height * 0.74
                           + 14 * Math.Sin(2 * Math.PI * share * 1.2 + phase)
                           + 6 * Math.Sin(2 * Math.PI * share * 3.4 + slant);
                double samples = Math.Pow(Math.Sin(Math.PI * share), 0.9);
                double bright = samples * Math.Clamp(
                    0.45 + 0.3 * Math.Sin(2 * Math.PI * share * 2.3 + crease)
                         + 0.25 * Math.Sin(2 * Math.PI * share * 7.1 + ragged)
                         + Between(-0.15, 0.15), 0.05, 1.0);
                byte AlphaAt(double share) => (byte)Math.Clamp(255 * share * bright, 0, 255);
                double reach = (60 + 55 * (0.5 + 0.5 * Math.Sin(2 * Math.PI * share * 1.7 + slant))
                                + Between(-12, 12)) * (0.6 + 0.4 * samples);
                double span = reach + 14;
                var backdrop = new LinearGradientBrush
                {
                    MappingMode = BrushMappingMode.Absolute,
                    StartPoint = new Point(x, y + 14),
                    EndPoint = new Point(x, y - reach),
                };
                backdrop.GradientStops.Add(new GradientStop(Color.FromArgb(0, 108, 255, 168), 0));
                backdrop.GradientStops.Add(new GradientStop(
                    Color.FromArgb(AlphaAt(.55), 108, 255, 168), 14 * 1.4 / span));
                backdrop.GradientStops.Add(new GradientStop(Color.FromArgb(AlphaAt(.32), 60, 232, 200), .45));
                backdrop.GradientStops.Add(new GradientStop(Color.FromArgb(AlphaAt(.16), 154, 112, 255), .78));
                backdrop.GradientStops.Add(new GradientStop(Color.FromArgb(0, 154, 112, 255), 1));
                backdrop.Freeze();
                context.DrawRectangle(backdrop, null, new Rect(x - 3.2 / 2, y - reach, 3.2, span));
            }
        }
        var rendered = new RenderTargetBitmap(CurtainWidth, CurtainHeight, 96, 96, PixelFormats.Pbgra32);
        rendered.Render(drawn);
        rendered.Freeze();
        return rendered;
    }

    private async void PlayIfComputer()
    {
        int turn = ++_computerTurn;
        if (!IsComputerShotDue(turn)) return;
        await Task.Delay(_gameVm.Strokes == 0 ? 2600 : 1400);
        if (!IsComputerShotDue(turn)) return;
        if (_gameVm.PickUp())
        {
            BallEllipse.Visibility = Visibility.Collapsed;
            if (!await FinishHole()) return;
            PlayIfComputer();
            return;
        }
        _computerSwing = _gameVm.ComputerSwing();
        _gameVm.Meter.Start();
        _lastFrame = null;
        CompositionTarget.Rendering += SwingMeter_Rendering;
    }

    private bool SwingForComputer()
    {
        if (_computerSwing is not var (backswing, power)) return false;
        var meter = _gameVm.Meter;
        switch (meter.Phase)
        {
            case SwingPhase.Backswing:
                if (meter.Putting && meter.Power >= power)
                {
                    meter.Power = power;
                    return meter.Release();
                }
                if (!meter.Putting && meter.Backswing >= backswing)
                {
                    meter.Backswing = backswing;
                    meter.Release();
                }
                break;
            case SwingPhase.Downswing:
                if (meter.Power >= power)
                {
                    meter.Power = power;
                    return meter.Hit();
                }
                break;
        }
        return false;
    }

    private bool ComputersShot => _gameVm.IsComputerTurn;

    private static Canvas MakeCoyotes()
    {
        var layer = new Canvas { Opacity = 0, Tag = "Coyotes" };
        var shadows = new Canvas
        {
            Opacity = .25,
            RenderTransform = new TransformGroup
            {
                Children =
                {
                    new ScaleTransform(1.25, 1.25),
                    new RotateTransform(),
                    new TranslateTransform(BikeShadow.X, BikeShadow.Y),
                },
            },
        };
        var figures = new Canvas
        {
            RenderTransform = new TransformGroup
            {
                Children = { new ScaleTransform(1.25, 1.25), new RotateTransform() },
            },
        };
        var coat = Brushes.Black;
        var fur = Solid(190, 162, 124);
        var chest = Solid(124, 110, 96);
        var cheek = Solid(106, 88, 68);
        var whiteEye = Solid(218, 200, 168);
        var orange = Solid(176, 118, 68);
        var brown = Solid(90, 68, 48);
        var pupil = Solid(26, 20, 14);
        foreach (var place in PackPlaces)
        {
            var underneath = new Canvas
            {
                RenderTransform = new TranslateTransform(place.X, place.Y),
            };
            Add(underneath, CoyoteBody, coat);
            Add(underneath, CoyoteTail, coat);
            Add(underneath, CoyoteHead, coat);
            Add(underneath, CoyoteEars, coat);
            shadows.Children.Add(underneath);

            var figure = new Canvas
            {
                RenderTransform = new TranslateTransform(place.X, place.Y),
            };
            foreach (var (front, back) in new[]
            {
                ("M9,-4.6 L15.5,-8.6 M9,4.6 L3.5,8.6 M-11,4.2 L-5,8.4 M-11,-4.2 L-17,-8.2",
                 "M15.5,-8.6 h.1 M3.5,8.6 h.1 M-5,8.4 h.1 M-17,-8.2 h.1"),
                ("M9,4.6 L15.5,8.6 M9,-4.6 L3.5,-8.6 M-11,-4.2 L-5,-8.4 M-11,4.2 L-17,8.2",
                 "M15.5,8.6 h.1 M3.5,-8.6 h.1 M-5,-8.4 h.1 M-17,8.2 h.1"),
            })
            {
                var pose = new Canvas { Opacity = figure.Children.Count == 0 ? 1 : 0 };
                Add(pose, Geometry.Parse(front), null, orange, 2.3);
                Add(pose, Geometry.Parse(back), null, brown, 2.8);
                figure.Children.Add(pose);
            }

            var tail = new Canvas();
            Add(tail, CoyoteTail, fur, cheek, 0.5);
            Add(tail, Geometry.Parse(
                    "M-17,0 C-22,-1.4 -28,-1.6 -33,-.6 L-33,.6 C-28,1.6 -22,1.4 -17,0 Z"), chest);
            Add(tail, Geometry.Parse(
                    "M-33,-2.2 C-35.6,-1.7 -37.6,-.8 -38.2,0 C-37.6,.8 -35.6,1.7 -33,2.2 C-33.8,.8 -33.8,-.8 -33,-2.2 Z"),
                pupil);
            figure.Children.Add(tail);

            var body = new Canvas();
            Add(body, CoyoteBody, fur, cheek, 0.6);
            Add(body, Geometry.Parse(
                    "M12.5,0 C9,-2.8 2,-3.4 -3,-3 C-8,-3.4 -13,-3 -15.6,0 C-13,3 -8,3.4 -3,3 C2,3.4 9,2.8 12.5,0 Z"),
                chest);
            Add(body, Geometry.Parse(
                    "M8,-1.2 l1.4,.3 M3,1.4 l1.6,-.2 M-2,-1.6 l1.4,.4 M-7,1.2 l1.6,.2 M-11,-1 l1.2,.4 M5,-.2 l1.2,0 M-5,.1 l1.4,0"),
                null, new SolidColorBrush(Color.FromArgb(112, 218, 200, 168)), 0.4);
            figure.Children.Add(body);

            var headPose = new Canvas
            {
                RenderTransform = new TransformGroup
                {
                    Children = { new ScaleTransform(1, 1, 13, 0), new RotateTransform(0, 13, 0) },
                },
            };
            Add(headPose, CoyoteHead, fur, cheek, 0.6);
            Add(headPose, Geometry.Parse("M13.6,-1.8 C16,-2.2 18.4,-1.4 20,0 C18.4,1.4 16,2.2 13.6,1.8 C13.2,.6 13.2,-.6 13.6,-1.8 Z"),
                Solid(154, 134, 108));
            Add(headPose, Geometry.Parse(
                    "M24,-1.6 C26,-1 27.6,-.6 28.4,0 C27.6,.6 26,1 24,1.6 Z"), whiteEye);
            Add(headPose, CoyoteEars, orange, cheek, 0.5);
            Add(headPose, Geometry.Parse("M17.2,-4 L16.4,-7 L19,-4.4 Z M17.2,4 L16.4,7 L19,4.4 Z"),
                whiteEye);
            Add(headPose, Geometry.Parse("M21.6,-2.3 h.1 M21.6,2.3 h.1"), null, pupil, 1.3);
            Add(headPose, new EllipseGeometry(new Point(28.8, 0), 1.3, 1.15), pupil);
            figure.Children.Add(headPose);

            figures.Children.Add(figure);
        }
        layer.Children.Add(shadows);
        layer.Children.Add(figures);
        return layer;
    }
}
