namespace IslandGolf.Models;

// A hole's contest, and the air it is played in.
public enum Contest { None, ClosestToPin, LongestDrive }
public enum HoleAir { Open, Airless, Still, Gale }
