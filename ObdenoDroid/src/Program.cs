using Android;

namespace Obdeno.Droid
{
    /// <summary>
    /// Android (the stand-in) creates MainActivity and shows its screen as text.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args) => AndroidHost.Run<MainActivity>(args);
    }
}
