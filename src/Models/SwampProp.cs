namespace IslandGolf.Models
{
    // waterside: wood decor, island space
    public class SwampProp
    {
        public const int Kinds = 3;        // bare log, one turtle, two turtles
        /// <summary>
        /// Kind values run 0 to 2, one per constant below, matching Kinds.
        /// </summary>
        public const int BareLog = 0;
        public const int OneTurtle = 1;    // log with turtle
        public const int TwoTurtles = 2;
        public const double Room = 45d;    // clear radius

        public double X { get; init; }
        public double Y { get; init; }
        public double A { get; init; }     // log axis in radians
        public int Kind { get; init; }
        /// <summary>
        /// Left at 1 unless set in the initializer.
        /// </summary>
        public double Scale { get; init; } = 1;
    }
}
