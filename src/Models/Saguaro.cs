namespace IslandGolf.Models
{
    // cactus: tall standing prop, island space
    public class Saguaro
    {
        /// <summary>
        /// Kind is expected in 0 to Kinds - 1.
        /// </summary>
        public const int Kinds = 3;      // three shapes, picked by kind
        public const double Room = 45d;  // clear radius

        public double X { get; init; }
        public double Y { get; init; }
        public int Kind { get; init; }
        /// <summary>
        /// Left at 1 unless set in the initializer.
        /// </summary>
        public double Scale { get; init; } = 1;
    }
}
