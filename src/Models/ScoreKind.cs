namespace IslandGolf;

// The marks a scoreboard box is painted to show.
public enum ScoreKind { Eagle, Birdie, Par, Bogey, DoubleBogey }
