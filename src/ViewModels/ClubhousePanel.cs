namespace IslandGolf.ViewModels;

// Which counter's panel is showing in the clubhouse.
public enum ClubhousePanel { None, NewRound, Load, Settings }
