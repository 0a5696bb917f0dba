namespace Obdeno
{
    /// <summary>
    /// The tabs of the main tabbed page, in the order they are shown.
    /// </summary>
    public enum TabType
    {
        Home,
        MyBag,
        Wishlist,
        Profile,
        Loyalty
    }
}
