/*
 * Holds the window's static drawing data and a few small helpers. The data covers pixel-grid and
 * path-markup geometries, colour tables, placement offsets, ship and roaming settings, timings and
 * glow effects; each static readonly value is built once when the type is initialised. Several
 * groups of geometries are drawn in one shared coordinate frame, so their pieces overlap and line
 * up when layered. The helpers cover easing, throttled opacity writes, grid snapping and the turn
 * check. Four leg builders append timed segments to a list and advance a time cursor passed by
 * ref, so chained calls produce one continuous, gap-free timeline.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using IslandGolf.ViewModels;

namespace IslandGolf;

public partial class GameWindow
{
	private static readonly Brush PelletBrush = Frozen(Color.FromRgb(247, 201, 168));

	private static readonly Color[] GhostColors =
	[
		Color.FromRgb(255, 34, 34),
		Color.FromRgb(255, 184, 222),
		Color.FromRgb(0, 255, 255),
		Color.FromRgb(255, 184, 71),
	];

	/// <summary>
	/// Both frames are 8 rows of 11 columns at scale 2.2, the same grid width and scale as
	/// CannonShape, so either frame can replace the other without shifting the sprite.
	/// </summary>
	private static readonly Geometry[] InvaderFrames =
	[
		Pixels(2.2,
			"  #     #  ",
			"   #   #   ",
			"  #######  ",
			" ## ### ## ",
			"###########",
			"# ####### #",
			"# #     # #",
			"   ## ##   "),

		Pixels(2.2,
			"  #     #  ",
			"#  #   #  #",
			"# ####### #",
			"### ### ###",
			"###########",
			" ######### ",
			"  #     #  ",
			" #       # "),
	];

	private static readonly Geometry CannonShape = Pixels(2.2,
		"     #     ",
		"    ###    ",
		" ######### ",
		"###########",
		"###########");

	private static readonly Geometry BurstShape = Pixels(2.2,
		"#   #   #",
		" #  #  # ",
		"  #   #  ",
		"##     ##",
		"  #   #  ",
		" #  #  # ",
		"#   #   #");

	/// <summary>
	/// Offsets of the pack members from a shared anchor; the first entry is the anchor itself at
	/// (0, 0).
	/// </summary>
	private static readonly Vector[] PackPlaces =
	[
		new(0, 0),
		new(-48, 15),
		new(-94, -13),
	];

	// Coyote: body + tail tuft carried behind; head forward; ears trail back.
	private static readonly Geometry CoyoteBody = Geometry.Parse(
		"M14,0 C14,-4.6 11,-6.2 6,-6.2 C2,-6.2 0,-4.6 -3,-4.6 C-7,-4.6 -10.5,-5.8 -13.5,-5 C-16.4,-4.2 -17.4,-2 -17.4,0 C-17.4,2 -16.4,4.2 -13.5,5 C-10.5,5.8 -7,4.6 -3,4.6 C0,4.6 2,6.2 6,6.2 C11,6.2 14,4.6 14,0 Z");

	/// <summary>
	/// The tail runs from x = -16 to -36.4, starting just inside the body's rear edge at -17.4 so
	/// the join is hidden.
	/// </summary>
	private static readonly Geometry CoyoteTail = Geometry.Parse("M-16,-2 C-21,-4 -28,-4.2 -36.4,-1.4 C-38.4,-.6 -38.4,.6 -36.4,1.4 C-28,4.2 -21,4 -16,2 Z");

	private static readonly Geometry CoyoteHead = Geometry.Parse("M12,-3.8 C15,-4.6 17.4,-5 19.6,-4.6 C22,-4.2 24,-2.6 28,-1.2 C29.4,-.6 29.4,.6 28,1.2 C24,2.6 22,4.2 19.6,4.6 C17.4,5 15,4.6 12,3.8 Z");

	/// <summary>
	/// Two separate closed triangles, one above and one below the centre line, mirrored in y.
	/// </summary>
	private static readonly Geometry CoyoteEars = Geometry.Parse("M15.8,-3.4 L15,-8.6 L20.4,-4.2 Z M15.8,3.4 L15,8.6 L20.4,4.2 Z");

	private static readonly Vector CruiseShadow = new(5, 7);

	private static readonly Color[] PartyColors =
	[
		Color.FromRgb(255, 60, 120),
		Color.FromRgb(255, 210, 30),
		Color.FromRgb(60, 230, 110),
		Color.FromRgb(40, 180, 255),
		Color.FromRgb(180, 90, 255),
	];

	// Cruiser
	private static readonly Geometry CruiseHull = Geometry.Parse(
		"M120,0 C112,-10 92,-19.5 60,-20.5 L-108,-20.5 C-116,-20.5 -120,-14 -120,-8 L-120,8 C-120,14 -116,20.5 -108,20.5 L60,20.5 C92,19.5 112,10 120,0 Z");

	private static readonly Vector BikeShadow = new(3, 4);

	private static readonly (Color Outer, Color Inner, Color Highlight)[] ButterflyColours =
	[
		(Color.FromRgb(244, 138, 26), Color.FromRgb(26, 16, 8), Colors.White),
		(Color.FromRgb(42, 138, 240), Color.FromRgb(16, 32, 64), Color.FromRgb(184, 232, 255)),
		(Color.FromRgb(255, 228, 80), Color.FromRgb(48, 40, 16), Color.FromRgb(80, 144, 224)),
		(Color.FromRgb(248, 248, 240), Color.FromRgb(144, 144, 144), Color.FromRgb(48, 48, 48)),
		(Color.FromRgb(240, 112, 184), Color.FromRgb(80, 24, 56), Colors.White),
	];

	private static readonly (double Left, double Y)[] GirderSpans =
	[(0, 166), (14, 180), (0, 166), (0, 180)];

	/// <summary>
	/// Levels run from 1 to 3, so level - 1, which ClimbLadder reads, stays between 0 and 2 and is
	/// never negative.
	/// </summary>
	private static readonly (int Level, double X)[] Ladders =
	[
		(1, 120),
		(2, 50),
		(3, 140),
	];

	private static readonly Geometry[] ApeFur =
	[
		Pixels(2,
			"     ####     ",
			"    ######    ",
			"    ######    ",
			"  ##########  ",
			" ############ ",
			"##############",
			"##############",
			"## ######## ##",
			"##  ######  ##",
			"#   ######   #",
			"   ###  ###   ",
			"  ####  ####  "),

		Pixels(2,
			"##   ####   ##",
			"##  ######  ##",
			"##  ######  ##",
			" ############ ",
			"  ##########  ",
			"  ##########  ",
			"   ########   ",
			"   ########   ",
			"   ########   ",
			"   ########   ",
			"   ###  ###   ",
			"  ####  ####  "),
	];

	/// <summary>
	/// ApeFace and ApeEyes use the same 14-by-12 grid and scale 2 as both ApeFur frames, so they
	/// sit in place as overlays on either frame.
	/// </summary>
	private static readonly Geometry ApeFace = Pixels(2,
		"              ",
		"              ",
		"     ####     ",
		"     ####     ",
		"      ##      ",
		"              ",
		"     ####     ",
		"     ####     ",
		"              ",
		"              ",
		"              ",
		"              ");

	private static readonly Geometry ApeEyes = Pixels(2,
		"              ",
		"              ",
		"     #  #     ",
		"              ",
		"              ",
		"              ",
		"              ",
		"              ",
		"              ",
		"              ",
		"              ",
		"              ");

	private static readonly Geometry BarrelBody = Pixels(1.6,
		"  ###  ",
		" ##### ",
		"#######",
		"#######",
		"#######",
		" ##### ",
		"  ###  ");

	private static readonly Geometry BarrelHoop = Pixels(1.6,
		"       ",
		" #     ",
		"  #    ",
		"   #   ",
		"    #  ",
		"     # ",
		"       ");

	/// <summary>
	/// BarrelStanding and BarrelBands share a 7-by-6 grid at scale 1.6, and BarrelBody and
	/// BarrelHoop share a 7-by-7 grid, so each pair layers exactly.
	/// </summary>
	private static readonly Geometry BarrelStanding = Pixels(1.6,
		" ##### ",
		"#######",
		"#######",
		"#######",
		"#######",
		" ##### ");

	private static readonly Geometry BarrelBands = Pixels(1.6,
		"       ",
		"#######",
		"       ",
		"       ",
		"#######",
		"       ");

	/// <summary>
	/// The Jumpman layers share an 8-by-9 grid at scale 1.8. Red fills rows 0–1 plus the outer
	/// columns of rows 4–5, skin fills rows 2–3, blue fills the middle of rows 4–6, and the legs
	/// take rows 7–8, so the colours never overlap.
	/// </summary>
	private static readonly Geometry JumpmanRed = Pixels(1.8,
		"  ####  ",
		" ###### ",
		"        ",
		"        ",
		"##    ##",
		"##    ##",
		"        ",
		"        ",
		"        ");

	private static readonly Geometry JumpmanSkin = Pixels(1.8,
		"        ",
		"        ",
		"  #### #",
		"  ####  ",
		"        ",
		"        ",
		"        ",
		"        ",
		"        ");

	private static readonly Geometry JumpmanBlue = Pixels(1.8,
		"        ",
		"        ",
		"        ",
		"        ",
		"  ####  ",
		"  ####  ",
		" ###### ",
		"        ",
		"        ");

	/// <summary>
	/// Two leg poses on the same 8-by-9 grid; only rows 7 and 8 differ between them.
	/// </summary>
	private static readonly Geometry[] JumpmanLegs =
	[
		Pixels(1.8,
			"        ",
			"        ",
			"        ",
			"        ",
			"        ",
			"        ",
			"        ",
			" ##  ## ",
			"##    ##"),

		Pixels(1.8,
			"        ",
			"        ",
			"        ",
			"        ",
			"        ",
			"        ",
			"        ",
			"  ####  ",
			" ##  ## "),
	];

	private static readonly Vector CraftShadow = new(46, 60);

	private static readonly SolidColorBrush CraftShade = new(Color.FromRgb(16, 16, 24));

	/// <summary>
	/// The chin point sits at (0, 0); the torso starts at y = -0.4 just above it and ends at 14,
	/// where the leg begins, so the body parts chain together at those two heights.
	/// </summary>
	private static readonly Geometry GrayHead =
		Geometry.Parse("M0,-16 C5.5,-16 7.5,-12 7,-8 C6.5,-4 3.5,-1 0,0 C-3.5,-1 -6.5,-4 -7,-8 C-7.5,-12 -5.5,-16 0,-16 Z");

	private static readonly Geometry GrayEyes =
		Geometry.Parse("M-.8,-8.4 C-1.6,-11.6 -5,-12.6 -6.4,-11 C-6.6,-8.6 -3.6,-6.6 -.8,-8.4 Z M.8,-8.4 C1.6,-11.6 5,-12.6 6.4,-11 C6.6,-8.6 3.6,-6.6 .8,-8.4 Z");

	private static readonly Geometry GrayTorso =
		Geometry.Parse("M-.6,-.4 L-.6,2 L-2.8,2 C-3.4,6 -2.6,11 -1.8,14 L1.8,14 C2.6,11 3.4,6 2.8,2 L.6,2 L.6,-.4 Z");

	/// <summary>
	/// Three open horizontal strokes with no enclosed area, so a fill draws nothing and only a pen
	/// makes them visible.
	/// </summary>
	private static readonly Geometry GrayRibs = Geometry.Parse("M-2.2,5 H2.2 M-2.4,7 H2.4 M-2.1,9 H2.1");

	private static readonly Geometry GrayArm =
		Geometry.Parse("M-3,2.4 C-5,6 -5.6,11 -5.4,17 l-1.1,3.4 M-5.4,17 l-.2,3.8 M-5.4,17 l.8,3.3");

	private static readonly Geometry GrayLeg = Geometry.Parse("M-1.2,14 C-1.6,18 -1.8,22 -1.8,26 l-1,1.8");
	private static readonly Geometry GrayShadow =
		Geometry.Parse(
			"M0,-1 L15,-1.4 L17,-2.6 L29,-2.4 L31,-.8 C33,-4.6 41,-5 42.5,0 C41,5 33,4.6 31,.8 L29,2.4 L17,2.6 L15,1.4 L0,1 Z M18,-2.6 L30,-4.8 L30.6,-4 L18,-1.6 Z M18,2.6 L30,4.8 L30.6,4 L18,1.6 Z");

	private static readonly double[] Hoos = [0, 0.75, 0.98, 1.24];

	/// <summary>
	/// The inner arrays hold one to three entries, so any code reading them has to use each array's
	/// own length.
	/// </summary>
	private static readonly bool[][] OwlFamilies =
	[
		[true, false, false],
		[false, true, false],
		[true, false],
		[false, true],
		[true],
		[false, false],
	];

	private static readonly ShipKind Liner = new(CruiseSize, 120, 120, 21, 38, CruiseShadow, new Vector(-112, 16));
	private static readonly ShipKind Freighter = new(1.1, 140, 140, 23, 32, new Vector(5, 7), new Vector(-136, 18));

	private static readonly ShipKind Tug = new(1.3, 26, 26, 10, 70, new Vector(3, 4), new Vector(-24, 8));
	/// <summary>
	/// A with-expression copies every value from Tug and changes only Behind (to 150) and Speed (to
	/// 46), which requires ShipKind to be a record or record struct.
	/// </summary>
	private static readonly ShipKind TugTowing = Tug with { Behind = 150, Speed = 46 };
	private static readonly Color[] ContainerColors =
	[
		Color.FromRgb(192, 48, 40),
		Color.FromRgb(36, 92, 168),
		Color.FromRgb(46, 138, 74),
		Color.FromRgb(224, 130, 30),
		Color.FromRgb(138, 144, 150),
		Color.FromRgb(30, 140, 150),
		Color.FromRgb(232, 200, 42),
		Color.FromRgb(236, 236, 232),
	];

	private static readonly Vector BalloonShadow = new(70, 95);

	private static readonly Geometry BalloonEnvelope =
		Geometry.Parse(
			"M0,-40 C24,-40 34,-22 32,-6 C30,10 16,22 10,30 L-10,30 C-16,22 -30,10 -32,-6 C-34,-22 -24,-40 0,-40 Z");

	private static readonly (Color Stripe, Color Basket)[] BalloonColours =
	[
		(Color.FromRgb(232, 66, 60), Color.FromRgb(255, 206, 58)),
		(Color.FromRgb(47, 127, 224), Color.FromRgb(248, 248, 244)),
		(Color.FromRgb(142, 68, 216), Color.FromRgb(255, 138, 43)),
		(Color.FromRgb(46, 168, 90), Color.FromRgb(248, 240, 208)),
	];

	private static readonly Vector CloudShadow = new(80, 110);

	// Albatross: broad straight wings
	private static readonly Geometry AlbatrossWings = Geometry.Parse(
		"M0,-2 C-10,-4 -22,-4.4 -32,-1.6 L-34.5,.4 C-22,-.2 -10,.8 -1,3 L1,3 C10,.8 22,-.2 34.5,.4 L32,-1.6 C22,-4.4 10,-4 0,-2 Z");

	private static readonly Geometry AlbatrossBody =
		Geometry.Parse("M0,-7 C1.9,-7 2.3,-2 1.9,4 L1.6,9 L-1.6,9 L-1.9,4 C-2.3,-2 -1.9,-7 0,-7 Z");

	private static readonly Geometry PhoenixWings = Geometry.Parse(
		"M0,-2 C-8,-7 -16,-8 -24,-4 L-21,-2 L-25,0 C-17,-1 -9,1 -1,3 L1,3 C9,1 17,-1 25,0 L21,-2 L24,-4 C16,-8 8,-7 0,-2 Z");

	private static readonly Geometry PhoenixBody =
		Geometry.Parse("M0,-7 C1.7,-7 2.1,-2 1.7,4 L0,7 L-1.7,4 C-2.1,-2 -1.7,-7 0,-7 Z");

	/// <summary>
	/// Three open curves that all start at (0, 5) and fan downward; like the other stroke-only
	/// paths here, they show up only when drawn with a pen.
	/// </summary>
	private static readonly Geometry PhoenixTail = Geometry.Parse("M0,5 C-3,12 -1,18 -5,25 M0,5 C0,12 2,18 1,28 M0,5 C3,12 2,18 6,24");

	// Dragonfly: four wings; slim long body
	private static readonly Geometry DragonflyWings = Geometry.Parse(
		"M0,-1 C-5,-4 -11,-4.4 -12.5,-2.4 C-11.5,-.6 -5,-.4 0,-1 Z M0,-1 C5,-4 11,-4.4 12.5,-2.4 C11.5,-.6 5,-.4 0,-1 Z M0,1 C-5,0 -10.5,.6 -12,2.8 C-10,4.2 -5,3.2 0,1 Z M0,1 C5,0 10.5,.6 12,2.8 C10,4.2 5,3.2 0,1 Z");

	/// <summary>
	/// A single open line from y = 1.5 to 16 with no area, which needs a stroke to appear.
	/// </summary>
	private static readonly Geometry DragonflyBody = Geometry.Parse("M0,1.5 L0,16");

	private static readonly Geometry BuzzardWings = Geometry.Parse(
		"M0,-3 C-8,-6 -16,-6 -22,-3 L-25,-2 L-21.5,-1 L-24,.2 L-20.5,.6 L-22,2 L-17,2.2 C-11,3 -5,4 -1,6 L1,6 C5,4 11,3 17,2.2 L22,2 L20.5,.6 L24,.2 L21.5,-1 L25,-2 L22,-3 C16,-6 8,-6 0,-3 Z");

	private static readonly Geometry BuzzardFeathers = Geometry.Parse("M-19,.8 C-12,1.4 -5,2.4 -1,4.4 L1,4.4 C5,2.4 12,1.4 19,.8 L17,2.2 C11,3 5,4 1,6 L-1,6 C-5,4 -11,3 -17,2.2 Z");

	private static readonly Geometry BuzzardBody = Geometry.Parse("M0,-7 C1.9,-6 2.3,-1 1.9,4 L3,11 L-3,11 L-1.9,4 C-2.3,-1 -1.9,-6 0,-7 Z");

	private static readonly Geometry GullWings =
		Geometry.Parse("M0,-1 C-5,-5 -11,-5 -17,0 C-11,-2 -6,-1 -1,3 L1,3 C6,-1 11,-2 17,0 C11,-5 5,-5 0,-1 Z");

	private static readonly Geometry GullBody = Geometry.Parse("M0,-5 C1.6,-5 2,-1 1.6,4 L0,8 L-1.6,4 C-2,-1 -1.6,-5 0,-5 Z");

	/// <summary>
	/// Two short open strokes at the wing ends, x = ±17, the same points where GullWings ends.
	/// </summary>
	private static readonly Geometry GullTips = Geometry.Parse("M-17,0 L-12.5,-2.2 M17,0 L12.5,-2.2");

	/// <summary>
	/// An alpha of 153 out of 255 makes this brush 60 percent opaque.
	/// </summary>
	private static readonly SolidColorBrush DragonShade = new(Color.FromArgb(153, 8, 2, 0));

	private static readonly Geometry DragonWings = Geometry.Parse(
		"M0,-30 C-8,-24 -20,-26 -40,-34 C-55,-38 -70,-30 -80,-18 C-70,-20 -64,-14 -60,-6 C-52,-12 -46,-8 -42,0 C-34,-6 -26,-4 -20,4 C-12,0 -6,2 0,8 C6,2 12,0 20,4 C26,-4 34,-6 42,0 C46,-8 52,-12 60,-6 C64,-14 70,-20 80,-18 C70,-30 55,-38 40,-34 C20,-26 8,-24 0,-30 Z");

	/// <summary>
	/// The flame runs from y = -63 to -140, beginning just past the body's nose at -62 so it
	/// appears to leave the mouth.
	/// </summary>
	private static readonly Geometry DragonFire = Geometry.Parse("M0,-63 C-7,-78 -16,-100 -9,-128 C-6,-112 -2,-112 0,-140 C2,-112 6,-112 9,-128 C16,-100 7,-78 0,-63 Z");
	/// <summary>
	/// Besides the main outline, the path holds a diamond tail tip from y = 68 to 86 and two open
	/// horn strokes; the horns have no area, so they show only when stroked.
	/// </summary>
	private static readonly Geometry DragonBody = Geometry.Parse(
		"M0,-62 C4,-60 4,-52 3,-46 C5,-32 6,-10 4,10 C3,30 2,50 0,70 C-2,50 -3,30 -4,10 C-6,-10 -5,-32 -3,-46 C-4,-52 -4,-60 0,-62 Z M0,68 L-6,77 L0,86 L6,77 Z M-3,-56 L-8,-64 M3,-56 L8,-64");

	private static readonly Geometry OrcaBody =
		Geometry.Parse(
			"M0,-50 C10,-48 12,-28 11,-8 C10,12 6,28 2,40 L-2,40 C-6,28 -10,12 -11,-8 C-12,-28 -10,-48 0,-50 Z");

	private static readonly Geometry OrcaFlippers =
		Geometry.Parse(
			"M-9,-24 C-19,-20 -23,-12 -23,-5 C-17,-9 -12,-13 -9,-16 Z M9,-24 C19,-20 23,-12 23,-5 C17,-9 12,-13 9,-16 Z");

	private static readonly Geometry OrcaPatches =
		Geometry.Parse(
			"M-9.5,-40 C-7,-42 -5,-37 -6,-30 C-8.5,-30 -10,-35 -9.5,-40 Z M9.5,-40 C7,-42 5,-37 6,-30 C8.5,-30 10,-35 9.5,-40 Z");

	/// <summary>
	/// The fluke begins at y = 38, inside the body's tail end at 40, so the two shapes overlap at
	/// the join. WhaleFluke and WhaleBody repeat this overlap at 60 and 62.
	/// </summary>
	private static readonly Geometry OrcaFluke =
		Geometry.Parse("M0,38 C-5,42 -15,44 -21,49 C-11,50 -5,48 0,45 C5,48 11,50 21,49 C15,44 5,42 0,38 Z");

	private static readonly Geometry DolphinBody = Geometry.Parse(
		"M0,-18 C1.5,-18 2,-15 2,-13 C5,-11 5.5,-2 4,4 C3,9 1.5,13 .6,15 L-.6,15 C-1.5,13 -3,9 -4,4 C-5.5,-2 -5,-11 -2,-13 C-2,-15 -1.5,-18 0,-18 Z M0,14 C-3,16 -6,17 -8,19 C-4,19 -2,18 0,17 C2,18 4,19 8,19 C6,17 3,16 0,14 Z");

	private static readonly Geometry WhaleBody = Geometry.Parse(
		"M0,-75 C14,-72 17,-40 15,-10 C13,20 8,45 3,62 L-3,62 C-8,45 -13,20 -15,-10 C-17,-40 -14,-72 0,-75 Z");

	private static readonly Geometry WhaleFlippers =
		Geometry.Parse(
			"M-13,-35 C-24,-28 -30,-18 -33,-9 C-24,-15 -18,-22 -12,-25 Z M13,-35 C24,-28 30,-18 33,-9 C24,-15 18,-22 12,-25 Z");

	private static readonly Geometry WhaleFluke =
		Geometry.Parse("M0,60 C-6,64 -20,67 -27,74 C-15,75 -6,72 0,68 C6,72 15,75 27,74 C20,67 6,64 0,60 Z");

	/// <summary>
	/// Each "h.1" is a segment 0.1 long, so when stroked it shows as a small spot rather than a
	/// line.
	/// </summary>
	private static readonly Geometry WhaleMottles =
		Geometry.Parse(
			"M-6,-40 h.1 M5,-30 h.1 M-8,-18 h.1 M7,-6 h.1 M-5,4 h.1 M4,16 h.1 M-3,28 h.1 M2,40 h.1 M-9,-28 h.1 M8,-44 h.1");

	// Pod of three
	private static readonly Vector[] PodPlaces =
	[
		new(0, 0),
		new(-16, 22),
		new(15, 30),
	];

	// Bat: swept angular wings spanning the body; tiny ear points
	private static readonly Geometry BatWings = Geometry.Parse(
		"M0,-2 C-3,-5 -7,-6 -13,-3 C-11,-1 -10,1 -11,3 C-9,2 -7,2 -6,4 C-5,2 -3,2 -2,4 L0,3 L2,4 C3,2 5,2 6,4 C7,2 9,2 11,3 C10,1 11,-1 13,-3 C7,-6 3,-5 0,-2 Z");

	private static readonly Geometry BatBody = Geometry.Parse(
		"M0,-5 C1.4,-5 1.8,-2 1.6,1 C1.4,4 .8,5 0,5.5 C-.8,5 -1.4,4 -1.6,1 C-1.8,-2 -1.4,-5 0,-5 Z M-1,-4.2 L-1.8,-6.6 L-.2,-4.8 Z M1,-4.2 L1.8,-6.6 L.2,-4.8 Z");

	private static readonly Roaming Sailing = new(40, 3, 35, 12, 26, 1, 4, 0.4);
	private static readonly Roaming Darting = new(55, 140, 70, 25, 55, 1.5, 6, 0.25);
	private static readonly Roaming Creeping = new(35, 5, 40, 6, 14, 1, 3.5, 0.3);
	private static readonly Roaming Gliding = new(60, 6, 30, 20, 40, 4, 12, 0.4);
	private static readonly Roaming Slithering = new(55, 9, 45, 15, 35, 2, 6, 0.5);
	private static readonly Roaming Drifting = new(50, 2.5, 25, 15, 30, 0, 2, 0.5);
	private static readonly Roaming Plodding = new(30, 2.5, 30, 5, 12, 4, 12, 0.45);
	private static readonly Roaming Pacing = new(12, 5, 70, 4, 10, 2, 7, 0.5);

	private static readonly TimeSpan CameraGlide = TimeSpan.FromSeconds(1.6);

	private static readonly TimeSpan CameraLinger = TimeSpan.FromSeconds(0.5);
	private static readonly TimeSpan Rise = TimeSpan.FromSeconds(3);
	private static readonly TimeSpan Fall = TimeSpan.FromSeconds(2);
	private static readonly TimeSpan RollTime = TimeSpan.FromSeconds(2);
	private static readonly Effect NightGlow = Glow(Color.FromRgb(207, 255, 176), 10);
	private static readonly Effect PlanktonGlow = Glow(Color.FromRgb(95, 240, 255), 8);

	internal static System.Windows.Point SnapToSnakeCell(System.Windows.Point p)
	{
		// Rounds each coordinate to the nearest multiple of SnakeCell. Math.Round rounds halves to
		// even, so with a cell of 10, x = 23 gives 20, x = 25 gives 20 (2.5 rounds to 2), and x =
		// 35 gives 40.
		return new System.Windows.Point(System.Math.Round(p.X / SnakeCell) * SnakeCell, System.Math.Round(p.Y / SnakeCell) * SnakeCell);
	}

	internal static double Smooth(double x)
	{
		// Smoothstep 3x² − 2x³ on x clamped to [0, 1]: inputs below 0 give 0 and inputs above 1
		// give 1. For example, 0.25 gives 0.0625 × 2.5 = 0.15625, and 0.5 gives 0.25 × 2 = 0.5.
		return System.Math.Clamp(x, 0, 1) * System.Math.Clamp(x, 0, 1) * (3 - (2 * System.Math.Clamp(x, 0, 1)));
	}

	internal static void SetOpacity(System.Windows.Controls.Image image, double opacity)
	{
		// Skips changes smaller than 0.03 to avoid needless property writes, but always applies an
		// exact 0 so a fading image ends fully hidden. For example, 0.02 → 0.01 is skipped, while
		// 0.02 → 0 is written.
		if (System.Math.Abs(image.Opacity - opacity) >= 0.03 || (opacity == 0 && image.Opacity != 0))
		{
			image.Opacity = opacity;
		}
	}

	private bool IsComputerShotDue(int turn)
	{
		// A check made with an older turn number returns false once _computerTurn has moved on,
		// and also when the window is closed, when it is not the computer's turn, when it is not
		// between shots, or when no club is selected.
		return turn == _computerTurn && !_closed && _gameVm.IsComputerTurn && _gameVm.IsBetweenShots && _gameVm.SelectedClub is not null;
	}

	private static void WalkAlong(int level, double fromX, double toX, ref double t, List<Leg> climb)
	{
		// Duration is distance over WalkSpeed, so 60 units at a speed of 30 takes 2. Direction
		// does not matter because of Abs, and fromX == toX adds a zero-length leg.
		double duration = System.Math.Abs(toX - fromX) / WalkSpeed;
		climb.Add(new Leg(t, t + duration, new System.Windows.Point(fromX, GirderY(level, fromX)), new System.Windows.Point(toX, GirderY(level, toX)), level));
		// Advancing t makes the next leg start exactly when this one ends.
		t += duration;
	}

	private static void ClimbLadder(int level, double x, ref double t, List<Leg> climb)
	{
		// The climb runs from level's girder up to level - 1's. The duration is positive only when
		// GirderY for level is greater than for level - 1 at x. The leg is tagged -1 instead of a
		// level number, which sets it apart from girder walking legs.
		double duration = (GirderY(level, x) - GirderY(level - 1, x)) / ClimbSpeed;
		climb.Add(new Leg(t, t + duration, new System.Windows.Point(x, GirderY(level, x)), new System.Windows.Point(x, GirderY(level - 1, x)), -1));
		t += duration;
	}

	private static void RollAlong(int level, double fromX, double toX, ref double at, List<Leg> roll)
	{
		// Same timing rule as WalkAlong but at BarrelSpeed; the cursor is named at and advances
		// the same way.
		double duration = System.Math.Abs(toX - fromX) / BarrelSpeed;
		roll.Add(new Leg(at, at + duration, new System.Windows.Point(fromX, GirderY(level, fromX)), new System.Windows.Point(toX, GirderY(level, toX)), level));
		at += duration;
	}

	private static void DropDown(int level, double x, ref double at, List<Leg> roll)
	{
		// Unlike the other builders, a drop always lasts DropTime whatever the height. It moves
		// from level - 1 down to level and, like a ladder leg, is tagged -1.
		roll.Add(new Leg(at, at + DropTime, new System.Windows.Point(x, GirderY(level - 1, x)), new System.Windows.Point(x, GirderY(level, x)), -1));
		at += DropTime;
	}
}
