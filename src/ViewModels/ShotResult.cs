namespace IslandGolf.ViewModels;

// How a shot ended, and what the ball came down on.
public enum ShotResult { InPlay, Holed, OutOfBounds, Contest }

public enum LandedOn { Nothing, Grass, Sand, Rock, Leaves, Water, Lava, Dust, MoonDust, Pixels, Clouds, Garden, Ice, Swamp, Void, Mist, Desktop }
