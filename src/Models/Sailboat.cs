namespace IslandGolf.Models
{
    // sailboat decor, island space
    public class Sailboat
    {
        /// <summary>
        /// Kind is expected in 0 to Kinds - 1.
        /// </summary>
        public const int Kinds = 4;      // four boat shapes
        public const double Room = 95d;  // clear radius

        public double X { get; init; }
        public double Y { get; init; }
        public double A { get; init; }
        public int Kind { get; init; }
        /// <summary>
        /// Left at 1 unless set in the initializer.
        /// </summary>
        public double Scale { get; init; } = 1;
    }
}
