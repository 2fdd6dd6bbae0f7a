// TEMPORARY, board branch only (built with -p:Board=true): empty declarations so that the compiler gets past the
// declaration phase while GameWindow is joined. Each entry goes as soon as the real type is in the build; this
// whole file is deleted before GameWindow comes into the default build.
namespace IslandGolf.ViewModels { public partial class GameViewModel { } }
