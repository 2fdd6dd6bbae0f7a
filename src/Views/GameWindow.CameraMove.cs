/*
 * Declares a three-value enum nested in GameWindow; being private by default, only GameWindow code
 * can use it.
 */
namespace IslandGolf
{
    public partial class GameWindow
    {
        enum CameraMove
        {
            Cut,
            Glide,
            ViaCourse,
        }
    }
}
