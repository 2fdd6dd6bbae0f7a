/*
 * Builds and starts the window's ambient background animations: flying creatures and craft,
 * clouds, swamp and lava bubbles, embers and a fountain, chosen from the current background
 * setting. UpdateBirds and UpdateLava each compare the setting with cached fields and rebuild
 * their layers only when it changes. Each sprite comes from a factory, mostly at zero opacity, and
 * is handed to an animation starter with a start delay drawn from the shared _birdRandom. On a
 * switch to Lava, UpdateBirds clears BirdLayer, so the dragon that UpdateLava puts there survives
 * only if UpdateLava runs after UpdateBirds.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using IslandGolf.ViewModels;

namespace IslandGolf;

public partial class GameWindow
{
    private void UpdateBirds()
    {
        string key = _gameVm.Settings.Background;
        // Every background except these eight ends up with empty bird and cloud layers.
        bool flies = key is "Ocean" or "Swamp" or "Night" or "Space" or "Desert" or "Arctic" or "Lava" or "Sky";
        // Skips the rebuild when the background matches the last build, so repeated calls do not
        // clear and restart running animations.
        if (flies == _birdsFlying && key == _birdsFor) return;
        _birdsFlying = flies;
        _birdsFor = key;
        BirdLayer.Children.Clear();
        CloudLayer.Children.Clear();

        if (!flies) return;
        // Sky gets no creatures from this loop, only clouds and craft below. Delays are staggered
        // 2.5 s apart with up to 2 s of jitter: i = 0 starts after 1–3 s, i = 2 after 6–8 s.
        for (int i = 0; i < (key == "Sky" ? 0 : BirdCount); i++)
        {
            // Ocean and any other flying background not listed fall through to the default gull.
            var bird = key switch
            {
                "Desert" => MakeBuzzard(),
                "Swamp" => MakeDragonfly(),
                "Arctic" => MakeAlbatross(),
                "Lava" => MakePhoenix(),
                "Night" => MakeShootingStar(),
                "Space" => MakeSaucer(),
                _ => MakeBird(),
            };

            BirdLayer.Children.Add(bird);
            FlyBird(bird, TimeSpan.FromSeconds(1 + i * 2.5 + _birdRandom.NextDouble() * 2));
        }

        // Night also gets shooting stars from the loop above and fireflies further down.
        if (key == "Night")
        {
            for (int i = 0; i < SatelliteCount; i++)
            {
                var satellite = MakeSatellite();
                BirdLayer.Children.Add(satellite);
                FlyBird(satellite, TimeSpan.FromSeconds(2 + i * 15 + _birdRandom.NextDouble() * 5));
            }

            for (int i = 0; i < BatCount; i++)
            {
                var bat = MakeBat();
                BirdLayer.Children.Add(bat);
                FlyBird(bat, TimeSpan.FromSeconds(1 + i * 3 + _birdRandom.NextDouble() * 3));
            }
        }

        if (key == "Sky")
        {
            // The first WhiteCloudCount indexes make white clouds and the rest rain clouds. Rain
            // delays count from the rain index j = i - WhiteCloudCount, so j = 0 starts after 4–10
            // s and j = 1 after 12–18 s. Clouds go to CloudLayer rather than BirdLayer.
            for (int i = 0; i < WhiteCloudCount + RainCloudCount; i++)
            {
                var cloud = MakeCloud(i >= WhiteCloudCount);
                CloudLayer.Children.Add(cloud);
                FlyBird(cloud, TimeSpan.FromSeconds(i < WhiteCloudCount ? i * 2 + _birdRandom.NextDouble() * 2 : 4 + (i - WhiteCloudCount) * 8 + _birdRandom.NextDouble() * 6));
            }

            for (int i = 0; i < BalloonCount; i++)
            {
                var balloon = MakeBalloon();
                BirdLayer.Children.Add(balloon);
                FlyBird(balloon, TimeSpan.FromSeconds(2 + i * 35 + _birdRandom.NextDouble() * 10));
            }

            var airliner = MakeCraft("Airliner", AddAirliner, AirlinerSize);
            // This depends on MakeCraft's child order: child 0 is dimmed almost to nothing, and
            // child 1 must be a Canvas or the cast below throws.
            airliner.Children[0].Opacity = 0.06;
            AddContrails((Canvas)airliner.Children[1]);
            BirdLayer.Children.Add(airliner);
            FlyBird(airliner, TimeSpan.FromSeconds(20 + _birdRandom.NextDouble() * 20));

            var biplane = MakeCraft("Biplane", AddBiplane, BiplaneSize);
            BirdLayer.Children.Add(biplane);
            FlyBird(biplane, TimeSpan.FromSeconds(8 + _birdRandom.NextDouble() * 12));

            BirdLayer.Children.Add(MakeCraft("RedBaron", AddTriplane, 1.1));

            var rocket = MakeRocket();
            BirdLayer.Children.Add(rocket);
            FlyBird(rocket, TimeSpan.FromSeconds(30 + _birdRandom.NextDouble() * 30));
        }

        if (key == "Desert")
        {
            var bike = MakeDirtBike();
            BirdLayer.Children.Add(bike);
            FlyBird(bike, TimeSpan.FromSeconds(10 + _birdRandom.NextDouble() * 15));

            var crawler = MakeSandRail();
            BirdLayer.Children.Add(crawler);
            FlyBird(crawler, TimeSpan.FromSeconds(25 + _birdRandom.NextDouble() * 15));

            var coyotes = MakeCoyotes();
            BirdLayer.Children.Add(coyotes);
            FlyBird(coyotes, TimeSpan.FromSeconds(15 + _birdRandom.NextDouble() * 20));
        }

        if (key == "Swamp")
        {
            var airboat = MakeAirboat();
            BirdLayer.Children.Add(airboat);
            FlyBird(airboat, TimeSpan.FromSeconds(12 + _birdRandom.NextDouble() * 15));
        }

        if (key == "Arctic")
        {
            var plane = MakeCraft("BushPlane", AddBushPlane, 1.2);
            BirdLayer.Children.Add(plane);
            FlyBird(plane, TimeSpan.FromSeconds(20 + _birdRandom.NextDouble() * 25));
        }

        if (key == "Space")
        {
            // Three extra shooting stars on top of the saucers, starting after 2–6, 5–9 and 8–12
            // s.
            for (int i = 0; i < 3; i++)
            {
                var star = MakeShootingStar();
                BirdLayer.Children.Add(star);
                FlyBird(star, TimeSpan.FromSeconds(2 + i * 3 + _birdRandom.NextDouble() * 4));
            }
        }

        if (key is "Night" or "Swamp")
        {
            for (int i = 0; i < FireflyCount; i++)
            {
                var firefly = MakeFirefly();
                BirdLayer.Children.Add(firefly);
                // Firefly delays have no per-index step, so all of them start within the first 4
                // s.
                FlyBird(firefly, TimeSpan.FromSeconds(_birdRandom.NextDouble() * 4));
            }
        }
    }

    private static Canvas MakeBird()
    {
        // The gull is stacked from four paths in draw order: the offset translucent shadow first
        // so it lies underneath, then the wings, the dark wing tips and the body on top.
        var bird = new Canvas { Opacity = 0 };
        // Scale comes before rotate in the group, and both start at identity, so any scaling is
        // applied before the sprite is turned.
        bird.RenderTransform = new TransformGroup { Children = { new ScaleTransform(), new RotateTransform() } };

        var wingShadow = new System.Windows.Shapes.Path { Data = GullWings, Fill = new SolidColorBrush(Color.FromArgb(48, 0, 16, 32)), RenderTransform = new TranslateTransform(10, 14) };
        bird.Children.Add(wingShadow);
        bird.Children.Add(new System.Windows.Shapes.Path { Data = GullWings, Fill = Brushes.White, Stroke = new SolidColorBrush(Color.FromRgb(154, 166, 176)), StrokeThickness = 0.8 });
        bird.Children.Add(new System.Windows.Shapes.Path { Data = GullTips, Stroke = new SolidColorBrush(Color.FromRgb(74, 79, 85)), StrokeThickness = 1.8, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round });
        bird.Children.Add(new System.Windows.Shapes.Path { Data = GullBody, Fill = Brushes.White, Stroke = new SolidColorBrush(Color.FromRgb(154, 166, 176)), StrokeThickness = 0.6 });

        return bird;
    }

    private static Canvas MakeBuzzard()
    {
        // The tag marks this canvas as a buzzard, unlike the untagged gull canvas.
        var buzzard = new Canvas { Opacity = 0, Tag = "Buzzard" };
        buzzard.RenderTransform = new TransformGroup { Children = { new ScaleTransform(), new RotateTransform() } };

        // The drawing sits in an inner canvas turned 90°, so its fixed turn stays separate from
        // the outer scale and rotation.
        var soaring = new Canvas { RenderTransform = new RotateTransform(90) };
        soaring.Children.Add(new System.Windows.Shapes.Path { Data = BuzzardWings, Fill = new SolidColorBrush(Color.FromArgb(56, 64, 36, 8)), RenderTransform = new TranslateTransform(12, 16) });
        soaring.Children.Add(new System.Windows.Shapes.Path { Data = BuzzardWings, Fill = new SolidColorBrush(Color.FromRgb(58, 46, 38)), Stroke = new SolidColorBrush(Color.FromRgb(36, 28, 22)), StrokeThickness = 0.6, StrokeLineJoin = PenLineJoin.Round });
        soaring.Children.Add(new System.Windows.Shapes.Path { Data = BuzzardFeathers, Fill = new SolidColorBrush(Color.FromRgb(142, 132, 122)) });
        soaring.Children.Add(new System.Windows.Shapes.Path { Data = BuzzardBody, Fill = new SolidColorBrush(Color.FromRgb(46, 36, 30)) });
        // Translating by half the 3-unit width centres the ellipse on x = 0, with its top 9.4
        // units above the origin.
        soaring.Children.Add(new Ellipse { Width = 3, Height = 3.6, Fill = new SolidColorBrush(Color.FromRgb(192, 86, 63)), RenderTransform = new TranslateTransform(-1.5, -9.4) });

        buzzard.Children.Add(soaring);
        return buzzard;
    }

    private void UpdateLava()
    {
        string key = _gameVm.Settings.Background;
        bool alive = key is "Lava" or "Swamp";
        // Uses the same change check as UpdateBirds, with its own cache fields, so a lava rebuild
        // is independent of a bird rebuild.
        if (alive == _lavaAlive && key == _lavaFor) return;
        _lavaAlive = alive;
        _lavaFor = key;
        LavaLayer.Children.Clear();

        if (!alive) return;
        bool swamp = key == "Swamp";
        // Swamp and lava draw on different bubble counts. Every bubble starts within 0–4 s.
        for (int i = 0; i < (swamp ? SwampBubbleCount : BubbleCount); i++)
        {
            var bubble = MakeBubble(swamp);
            LavaLayer.Children.Add(bubble);
            PopBubble(bubble, TimeSpan.FromSeconds(_birdRandom.NextDouble() * 4));
        }

        // Swamp stops after its bubbles. Embers, the fountain and the dragon are built only for
        // Lava.
        if (swamp) return;
        for (int i = 0; i < EmberCount; i++)
        {
            var ember = new Ellipse { Width = 3, Height = 3, Opacity = 0, Fill = new SolidColorBrush(Color.FromRgb(255, 192, 80)) };
            LavaLayer.Children.Add(ember);
            DriftEmber(ember, TimeSpan.FromSeconds(_birdRandom.NextDouble() * 5));
        }

        var fountain = MakeFountain();
        LavaLayer.Children.Add(fountain);
        Erupt(fountain, TimeSpan.FromSeconds(4 + _birdRandom.NextDouble() * 6));

        var dragon = MakeDragon();
        // The dragon goes into BirdLayer, not LavaLayer, so leaving Lava clears it through
        // UpdateBirds' rebuild of BirdLayer rather than here.
        BirdLayer.Children.Add(dragon);
        FlyDragon(dragon, TimeSpan.FromSeconds(20 + _birdRandom.NextDouble() * 20));
    }

    private Point? OpenGround(double room)
    {
        // With no camera view, the whole screen is searched.
        Rect view = _gameVm.CameraView ?? new Rect(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight);
        // Makes up to 30 random tries inside the view, inset by room on every side, and returns
        // null if none lands on open water. For an 800-wide view with room 50, x falls in [50,
        // 750). Math.Max keeps the span from going negative when the view is narrower than 2 ×
        // room, which pins x at view.Left + room.
        for (int i = 0; i < 30; i++)
        {
            var spot = new Point(
                view.Left + room + _birdRandom.NextDouble() * Math.Max(0, view.Width - room * 2),
                view.Top + room + _birdRandom.NextDouble() * Math.Max(0, view.Height - room * 2));
            if (_gameVm.IsOpenWater(spot, room)) return spot;
        }

        return null;
    }

    private static Ellipse Spark(double size)
    {
        // Starts invisible with its own TranslateTransform, so a caller can move and fade each
        // spark separately.
        return new Ellipse
        {
            Width = size,
            Height = size,
            Opacity = 0,
            Fill = new SolidColorBrush(Color.FromRgb(255, 184, 64)),
            RenderTransform = new TranslateTransform(),
        };
    }

    private static Canvas MakeBubble(bool swamp = false)
    {
        var bubble = new Canvas();

        RadialGradientBrush fill;
        if (!swamp)
        {
            // Lava bubbles use a plain two-colour radial gradient, with the bright centre shifted
            // toward the upper left.
            fill = new RadialGradientBrush(Color.FromRgb(255, 224, 112), Color.FromRgb(232, 80, 16)) { GradientOrigin = new Point(0.35, 0.35) };
        }
        else
        {
            // Swamp bubbles use three partly transparent stops, so the background shows through
            // them.
            fill = new RadialGradientBrush { GradientOrigin = new Point(0.35, 0.32) };
            fill.GradientStops.Add(new GradientStop(Color.FromArgb(224, 216, 240, 168), 0));
            fill.GradientStops.Add(new GradientStop(Color.FromArgb(144, 126, 160, 64), 0.35));
            fill.GradientStops.Add(new GradientStop(Color.FromArgb(176, 72, 98, 36), 1));
        }

        var blob = new Ellipse
        {
            Width = 26,
            Height = 26,
            Opacity = 0,
            StrokeThickness = 1.2,
            Stroke = swamp ? new SolidColorBrush(Color.FromArgb(192, 46, 64, 24)) : new SolidColorBrush(Color.FromRgb(122, 32, 8)),
            Fill = fill,
            RenderTransform = new ScaleTransform(0, 0, 13, 13),
        };
        // Offsetting by half the 26-unit size centres the blob on the bubble canvas's origin.
        Canvas.SetLeft(blob, -13);
        Canvas.SetTop(blob, -13);

        if (swamp)
        {
            // The ring is tagged "Ring" so it can be told apart from the sparks. Unlike the blob,
            // it starts at full scale.
            var ring = new Ellipse
            {
                Tag = "Ring",
                Width = 26,
                Height = 26,
                Opacity = 0,
                Stroke = new SolidColorBrush(Color.FromArgb(176, 200, 220, 152)),
                StrokeThickness = 1.4,
                RenderTransform = new ScaleTransform(1, 1, 13, 13),
            };
            Canvas.SetLeft(ring, -13);
            Canvas.SetTop(ring, -13);

            // Swamp child order is blob, four sparks, then the ring, so the ring is drawn on top.
            bubble.Children.Add(blob);
            for (int i = 0; i < 4; i++)
            {
                var spark = Spark(2.4);
                spark.Fill = new SolidColorBrush(Color.FromRgb(142, 176, 82));
                bubble.Children.Add(spark);
            }

            bubble.Children.Add(ring);
            return bubble;
        }

        // A lava bubble holds the blob and six larger sparks in their default orange, and has no
        // ring.
        bubble.Children.Add(blob);
        for (int i = 0; i < 6; i++)
            bubble.Children.Add(Spark(3));

        return bubble;
    }
}
