namespace Obdeno
{
    /// <summary>
    /// Product row of an action sheet, such as a free-gift choice: Value is the product name,
    /// Code the product code and ImageSource its image URL.
    /// </summary>
    public class ProductItemViewModel : ActionSheetItemViewModel
    {
        public string Code { get; set; }

        public string ImageSource { get; set; }
    }
}
