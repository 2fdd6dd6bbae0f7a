/*
 * Builds and runs a small night-time digging scene on a canvas: MakeDigger assembles the figure
 * and its props, and Dig places it, animates it and then schedules itself again. Dig reaches each
 * part by its child index and by its transform's position inside its group. The order in which
 * MakeDigger adds children is therefore a contract between the two methods. Each Dig call fades
 * the scene in and out over one visit, repeats a 2.8-second shovel cycle for that visit, and
 * starts the next call from the fade's Completed handler while HauntedHere still holds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace IslandGolf
{
	public partial class GameWindow : Window
	{
		/// <summary>Builds the hidden digger: a dark post with a warm glow, a lantern, the shovelling figure and four clods of earth.</summary>
		private static Canvas MakeDigger()
		{
			// Starts fully transparent so nothing shows until Dig's fade runs. Dig reads children
			// 0 to 3 by index and treats every child from index 4 on as a clod, so keep this add
			// order.
			Canvas digger = new Canvas
			{
				Opacity = 0.0,
				RenderTransform = new ScaleTransform(DiggerScale, DiggerScale)
			};
			Canvas element = digger;
			// The 26-unit height with the -13 shift centres the rectangle vertically on the
			// digger's origin.
			Rectangle pickHead = new Rectangle
			{
				Width = PeacockSpeed,
				Height = 26.0,
				RadiusX = 1.0,
				RadiusY = 1.0,
				Fill = Frozen(System.Windows.Media.Color.FromRgb(18, 14, 10)),
				Stroke = Frozen(System.Windows.Media.Color.FromRgb(74, 60, 44)),
				StrokeThickness = 1.2,
				RenderTransform = new TranslateTransform(-7.0, -13.0)
			};
			UIElementCollection children = element.Children;
			children.Add(pickHead);
			// Dig casts the first transform in this group to ScaleTransform and animates it, so
			// the scale must stay first. The glow is scaled to 0.30 about (9, 12) before it is
			// shifted.
			Ellipse ghostBlush = new Ellipse
			{
				Width = AuroraGathers,
				Height = DeerSpeed,
				Fill = new RadialGradientBrush(System.Windows.Media.Color.FromRgb(90, 72, 52), System.Windows.Media.Color.FromRgb(58, 46, 34)),
				RenderTransform = new TransformGroup
				{
					Children = { new ScaleTransform(0.30, 0.30, 9.0, 12.0), new TranslateTransform(12.0, -12.0) }
				}
			};
			UIElementCollection collection = element.Children;
			collection.Add(ghostBlush);
			// The LanternLight result must stay this canvas's first child, because Dig animates
			// that child's opacity with Guttering.
			Canvas lanternCanvas = new Canvas
			{
				RenderTransform = new TranslateTransform(-14.0, -20.0)
			};
			lanternCanvas.Children.Add(LanternLight(64.0));
			Canvas lanternHolder = lanternCanvas;
			Rectangle lantern = new Rectangle
			{
				Width = 4.0,
				Height = 4.0,
				Fill = Frozen(System.Windows.Media.Color.FromRgb(255, 216, 112)),
				Stroke = Frozen(System.Windows.Media.Color.FromRgb(48, 40, 32)),
				StrokeThickness = 0.8,
				RenderTransform = new TranslateTransform(-2.0, -2.0)
			};
			UIElementCollection lanternChildren = lanternHolder.Children;
			lanternChildren.Add(lantern);
			Canvas lanternItem = lanternCanvas;
			element.Children.Add(lanternItem);
			// Dig takes this canvas's second child as the upper body, so the MoonShadow element
			// must stay first.
			Canvas body = new Canvas
			{
				RenderTransform = new TranslateTransform(0.0, -20.0)
			};
			body.Children.Add(MoonShadow(ManSide));
			SolidColorBrush pale = Frozen(System.Windows.Media.Color.FromRgb(60, 54, 46));
			// The rotation has no centre set, so it pivots at (0, 0), the shoulder line; swinging
			// it turns the shovel, hands and head together.
			Canvas upper = new Canvas
			{
				RenderTransform = new RotateTransform()
			};
			// The lift animation moves this canvas vertically, and Dig finds it as the upper
			// body's first child.
			Canvas arms = new Canvas
			{
				RenderTransform = new TranslateTransform()
			};
			UIElementCollection shaftChildren = arms.Children;
			// Together with the scoop, this puts the shovel tip 18.5 units below the pivot. Dig
			// uses that radius to find where clods leave the shovel.
			Path shaft = new Path
			{
				Data = Geometry.Parse("M-2,1 L0,13"),
				Stroke = Frozen(System.Windows.Media.Color.FromRgb(122, 90, 54)),
				StrokeThickness = BaronLag,
				StrokeStartLineCap = PenLineCap.Round
			};
			shaftChildren.Add(shaft);
			UIElementCollection scoopChildren = arms.Children;
			Path scoop = new Path
			{
				Data = Geometry.Parse("M-2.5,12 L2.5,12 L2,17 L0,18.5 L-2,17 Z"),
				Fill = Frozen(System.Windows.Media.Color.FromRgb(138, 142, 148))
			};
			scoopChildren.Add(scoop);
			Canvas shovelItem = arms;
			upper.Children.Add(shovelItem);
			UIElementCollection handChildren = upper.Children;
			Path hands = new Path
			{
				Data = Geometry.Parse("M-6,-1 L-2,3 M6,-1 L-1,8"),
				Stroke = pale,
				StrokeThickness = 2.4,
				StrokeStartLineCap = PenLineCap.Round,
				StrokeEndLineCap = PenLineCap.Round
			};
			handChildren.Add(hands);
			UIElementCollection shoulderChildren = upper.Children;
			Ellipse shoulders = new Ellipse
			{
				Width = 15.0,
				Height = 8.0,
				Fill = pale,
				RenderTransform = new TranslateTransform(-7.5, -5.0)
			};
			shoulderChildren.Add(shoulders);
			UIElementCollection headChildren = upper.Children;
			Ellipse head = new Ellipse
			{
				Width = 11.0,
				Height = 11.0,
				Fill = Frozen(System.Windows.Media.Color.FromRgb(82, 70, 54)),
				Stroke = Frozen(System.Windows.Media.Color.FromRgb(42, 36, 28)),
				StrokeThickness = 0.6,
				RenderTransform = new TranslateTransform(-5.5, -6.5)
			};
			headChildren.Add(head);
			UIElementCollection noseChildren = upper.Children;
			Ellipse nose = new Ellipse
			{
				Width = 6.0,
				Height = 6.0,
				Fill = Frozen(System.Windows.Media.Color.FromRgb(54, 46, 36)),
				RenderTransform = new TranslateTransform(-3.0, -4.0)
			};
			noseChildren.Add(nose);
			body.Children.Add(upper);
			element.Children.Add(body);

			// Four clods of earth, thrown from the shovel.
			for (int n = 0; n < 4; n++)
			{
				// Each clod stays invisible until its launch keyframe in Dig and is moved only
				// through this TranslateTransform.
				Ellipse clod = new Ellipse
				{
					Width = DiggerScale,
					Height = DiggerScale,
					Fill = Frozen(System.Windows.Media.Color.FromRgb(90, 72, 52)),
					Opacity = 0.0,
					RenderTransform = new TranslateTransform()
				};
				UIElementCollection clodChildren = element.Children;
				clodChildren.Add(clod);
			}
			return digger;
		}

		/// <summary>Places the digger on open ground, fades it in and out, swings the shovel and throws the clods; without free ground it only waits and hides.</summary>
		private void Dig(Canvas scene, TimeSpan delay)
		{
			TimeSpan At(double seconds) => TimeSpan.FromSeconds(seconds);
			// When HauntedHere fails, no animation starts, which also ends the chain of repeated
			// Dig calls.
			if (!HauntedHere(scene, HauntedLayer))
			{
				return;
			}
			Point spot;
			Point? ground = OpenGround(85.0);
			if (!ground.HasValue)
			{
				// Holds opacity at 0 for four seconds after the delay, then collapses the scene.
				// This branch schedules no further Dig call.
				DoubleAnimation doubleAnimation = new DoubleAnimation(0.0, 0.0, TimeSpan.FromSeconds(4.0))
				{
					BeginTime = delay
				};
				doubleAnimation.Completed += delegate
				{
					if (HauntedHere(scene, HauntedLayer))
					{
						scene.Visibility = Visibility.Collapsed;
					}
				};
				scene.BeginAnimation(UIElement.OpacityProperty, doubleAnimation);
				return;
			}
			spot = ground.Value;
			Canvas.SetLeft(scene, spot.X);
			Canvas.SetTop(scene, spot.Y);
			// Length of one whole visit; the fade, the glow and every repeating cycle below are
			// timed against it.
			TimeSpan timeSpan = TimeSpan.FromSeconds(BirdBetween(GhostGap, 50.0));
			DoubleAnimationUsingKeyFrames fadeFrames = new DoubleAnimationUsingKeyFrames
			{
				BeginTime = delay
			};
			DoubleAnimationUsingKeyFrames fade = fadeFrames;
			// With a 30-second visit: 0 at 0 s, fully shown at 2 s, held until 28 s, and gone
			// again at 30 s.
			fade.KeyFrames.Add(new LinearDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(At(0.0))));
			fade.KeyFrames.Add(new LinearDoubleKeyFrame(1.0, KeyTime.FromTimeSpan(At(2.0))));
			fade.KeyFrames.Add(new LinearDoubleKeyFrame(1.0, KeyTime.FromTimeSpan(timeSpan - At(2.0))));
			fade.KeyFrames.Add(new LinearDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(timeSpan)));
			// Starts the next visit only if HauntedHere still holds when this fade ends, with a
			// new delay drawn from BirdBetween(10, 30).
			fade.Completed += delegate
			{
				if (HauntedHere(scene, HauntedLayer))
				{
					Dig(scene, TimeSpan.FromSeconds(BirdBetween(10, 30)));
				}
			};
			scene.BeginAnimation(UIElement.OpacityProperty, fade);
			// Index 0 is the first shape MakeDigger added; its opacity rises from 0.35 to 1 over
			// the visit.
			UIElement glow = scene.Children[0];
			DependencyProperty opacityProperty = UIElement.OpacityProperty;
			DoubleAnimation glowFade = new DoubleAnimation(0.35, 1.0, timeSpan)
			{
				BeginTime = delay
			};
			glow.BeginAnimation(opacityProperty, glowFade);
			DoubleAnimation oscillation = new DoubleAnimation(0.3, 1.0, timeSpan)
			{
				BeginTime = delay
			};
			DoubleAnimation flicker = oscillation;
			// At 4 frames per second the growing scale moves in visible steps. X and Y each get
			// their own instance of the same animation.
			Timeline.SetDesiredFrameRate(flicker, 4);
			ScaleTransform scaleTransform = (ScaleTransform)((TransformGroup)scene.Children[1].RenderTransform).Children[0];
			scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, flicker);
			scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, flicker.Clone());
			((Canvas)scene.Children[2]).Children[0].BeginAnimation(UIElement.OpacityProperty, Guttering());
			// The body canvas is child 3, and the upper body is its second child.
			Canvas upper = (Canvas)((Canvas)scene.Children[3]).Children[1];
			DoubleAnimationUsingKeyFrames swingFrames = new DoubleAnimationUsingKeyFrames
			{
				BeginTime = delay,
				RepeatBehavior = new RepeatBehavior(timeSpan)
			};
			DoubleAnimationUsingKeyFrames swing = swingFrames;
			(double, double)[] swingKeys = new(double, double)[6]
			{
				(0.0, 0.0),
				(1.0, 0.0),
				(1.6, -50.0),
				(2.0, -50.0),
				(2.6, 0.0),
				(2.8, 0.0)
			};
			foreach (var (time, angle) in swingKeys)
			{
				swing.KeyFrames.Add(new SplineDoubleKeyFrame(angle, KeyTime.FromTimeSpan(At(time)), new KeySpline(0.4, 0.0, 0.6, 1.0)));
			}
			Timeline.SetDesiredFrameRate(swing, 20);
			((RotateTransform)upper.RenderTransform).BeginAnimation(RotateTransform.AngleProperty, swing);
			DoubleAnimationUsingKeyFrames liftFrames = new DoubleAnimationUsingKeyFrames
			{
				BeginTime = delay,
				RepeatBehavior = new RepeatBehavior(timeSpan)
			};
			DoubleAnimationUsingKeyFrames lift = liftFrames;
			(double, double)[] liftKeys = new(double, double)[4]
			{
				(0.0, 0.0),
				(0.5, 4.0),
				(1.0, 0.0),
				(2.8, 0.0)
			};
			foreach (var (time, offset) in liftKeys)
			{
				lift.KeyFrames.Add(new SplineDoubleKeyFrame(offset, KeyTime.FromTimeSpan(At(time)), new KeySpline(0.4, 0.0, 0.6, 1.0)));
			}
			Timeline.SetDesiredFrameRate(lift, 20);
			((TranslateTransform)((Canvas)upper.Children[0]).RenderTransform).BeginAnimation(TranslateTransform.YProperty, lift);
			// This is -50° in radians, the swing's peak angle, so the computed tip matches the
			// raised shovel.
			double throwAngle = -0.87266462599716477;
			// Rotates the tip at (0, 18.5) about the pivot and adds the body's -20 offset. That
			// gives about (14.2, -8.1).
			Point shovelTip = new Point(-18.5 * Math.Sin(throwAngle), -20.0 + 18.5 * Math.Cos(throwAngle));
			for (int i = 4; i < scene.Children.Count; i++)
			{
				// Each clod gets its landing point once per Dig call, so it lands at the same spot
				// in every cycle of one visit.
				Point marchStart = new Point(21.0 + BirdBetween(-4.0, 4.0), BirdBetween(-6.0, 6.0));
				DoubleAnimationUsingKeyFrames xFrames = new DoubleAnimationUsingKeyFrames
				{
					BeginTime = delay,
					RepeatBehavior = new RepeatBehavior(timeSpan)
				};
				DoubleAnimationUsingKeyFrames clodX = xFrames;
				DoubleAnimationUsingKeyFrames yFrames = new DoubleAnimationUsingKeyFrames
				{
					BeginTime = delay,
					RepeatBehavior = new RepeatBehavior(timeSpan)
				};
				DoubleAnimationUsingKeyFrames clodY = yFrames;
				DoubleAnimationUsingKeyFrames opacityFrames = new DoubleAnimationUsingKeyFrames
				{
					BeginTime = delay,
					RepeatBehavior = new RepeatBehavior(timeSpan)
				};
				DoubleAnimationUsingKeyFrames clodOpacity = opacityFrames;
				// Launch falls between 1.7 and 1.8 s, just after the swing peaks at 1.6 s. Landing
				// falls between 2.1 and 2.2 s.
				double launch = 1.7 + BirdBetween(0.0, 0.1);
				double land = 2.1 + BirdBetween(0.0, 0.1);
				clodX.KeyFrames.Add(new DiscreteDoubleKeyFrame(shovelTip.X - 1.3, KeyTime.FromTimeSpan(At(launch))));
				clodX.KeyFrames.Add(new LinearDoubleKeyFrame(marchStart.X, KeyTime.FromTimeSpan(At(land))));
				clodX.KeyFrames.Add(new DiscreteDoubleKeyFrame(marchStart.X, KeyTime.FromTimeSpan(At(2.8))));
				clodY.KeyFrames.Add(new DiscreteDoubleKeyFrame(shovelTip.Y - 1.3, KeyTime.FromTimeSpan(At(launch))));
				clodY.KeyFrames.Add(new SplineDoubleKeyFrame(marchStart.Y, KeyTime.FromTimeSpan(At(land)), new KeySpline(0.2, 0.6, 0.6, 1.0)));
				clodY.KeyFrames.Add(new DiscreteDoubleKeyFrame(marchStart.Y, KeyTime.FromTimeSpan(At(2.8))));
				// Each clod is visible only from launch until 0.1 s after landing. It stays hidden
				// through 2.8 s, where every clod cycle ends with the swing.
				clodOpacity.KeyFrames.Add(new DiscreteDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(At(0.0))));
				clodOpacity.KeyFrames.Add(new DiscreteDoubleKeyFrame(1.0, KeyTime.FromTimeSpan(At(launch))));
				clodOpacity.KeyFrames.Add(new DiscreteDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(At(land + 0.1))));
				clodOpacity.KeyFrames.Add(new DiscreteDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(At(2.8))));
				// Only position is throttled to MarchSteps frames per second; opacity changes in
				// discrete jumps anyway.
				DoubleAnimationUsingKeyFrames[] motion = new DoubleAnimationUsingKeyFrames[2] { clodX, clodY };
				foreach (DoubleAnimationUsingKeyFrames item in motion)
				{
					Timeline.SetDesiredFrameRate(item, MarchSteps);
				}
				UIElement clod = scene.Children[i];
				((TranslateTransform)clod.RenderTransform).BeginAnimation(TranslateTransform.XProperty, clodX);
				((TranslateTransform)clod.RenderTransform).BeginAnimation(TranslateTransform.YProperty, clodY);
				clod.BeginAnimation(UIElement.OpacityProperty, clodOpacity);
			}
		}
	}
}
