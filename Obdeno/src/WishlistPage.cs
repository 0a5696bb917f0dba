namespace Obdeno
{
    /// <summary>
    /// Root of the Wishlist tab: the wishlisted products as a grid (WishlistPageViewModel as the
    /// ProductsListView's items provider), removal asking for confirmation, and a message when the
    /// wishlist is empty.
    /// </summary>
    public class WishlistPage : BaseContentPage<WishlistPageViewModel>
    {
        public WishlistPage()
        {
            ViewModel = new WishlistPageViewModel();
        }
    }
}
