using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>
    /// This class/file is a 'fake' instance of the three files input into the Xamarin Community Toolkit NuGet package
    ///  (i.e. the 'real' files would be XCTInitializer.cs, XCTInitCaller.cs and XCTInitCaller.netstandard.cs).
    /// This is NOT how that package is intended to be used: this is a workaround because that package doesn't
    /// seem to work for us (see files it was taken from for more explanation).
    /// It is also intended to be usable without that package, using something like:
    /// <CODE>internal class XCTInitializer { public static void InitXCT() => new XCTInitCaller().CallInit(); }</CODE>
    /// </summary>
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// Starts the Xamarin Community Toolkit directly through XCT.Init. This lets the shared
        /// code start the toolkit without relying on that package's generated files.
        /// </summary>
        public void CallInit() {
            XCT.Init();
        }
    }
}
