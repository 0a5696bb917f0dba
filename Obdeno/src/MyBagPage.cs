namespace Obdeno
{
    /// <summary>
    /// Root page of the My Bag tab (MyBagPage.xaml): the bag lines with their size, colour and
    /// quantity, the totals, the empty state, and the apply-discounts and checkout buttons. Each
    /// line's options open the MyBagOptionsMenu.
    /// </summary>
    public class MyBagPage : BaseContentPage<MyBagPageViewModel>
    {
        public MyBagPage()
        {
            ViewModel = new MyBagPageViewModel();
        }
    }
}
