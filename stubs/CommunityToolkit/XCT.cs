// Stand-in for Xamarin.CommunityToolkit: its initializer, which has nothing to set up here.
namespace Xamarin.CommunityToolkit.Helpers
{
    /// <summary>
    /// The toolkit's start-up call; none of its views or effects are used, so it does nothing.
    /// </summary>
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}
