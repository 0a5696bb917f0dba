/*
 * Central constants for a Xamarin.Forms app: shared colors, per-state color and image sets, value
 * converters, font names and image resource names, plus VisualDesign, which rescales layout values
 * from a fixed design canvas to the current screen. VisualDesign works only after Initialize has
 * stored the device size and density; every Scale* call goes through ScaleWidth or ScaleHeight.
 * ConfigDefaultsProvider reads a brand-specific JSON stream into a DefaultConfigDto and returns
 * null if that fails.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Obdeno
{
    public static class Colors
    {
		public static readonly Color BRAND_WHITE = Xamarin.Forms.Color.White;
		/// <summary>
		/// Integer FromRgba takes 0–255 channels, so an alpha of 255 means fully opaque.
		/// </summary>
		public static readonly Color BRAND_LIGHT_GRAY = Xamarin.Forms.Color.FromRgba(242, 242, 242, 255);
		public static readonly Color BRAND_GRAY = Xamarin.Forms.Color.FromRgba(229, 229, 229, 255);
		public static readonly Color DISABLED_GRAY = Xamarin.Forms.Color.FromRgba(204, 204, 204, 255);
		public static readonly Color DARK_GRAY = Xamarin.Forms.Color.FromRgb(51, 51, 51);
		public static readonly Color BRAND_DARK_GRAY = Xamarin.Forms.Color.FromRgba(155, 155, 155, 255);
		public static readonly Color BRAND_BLACK = Xamarin.Forms.Color.FromRgba(0, 0, 0, 255);
		public static readonly Color BRAND_RED = Xamarin.Forms.Color.FromRgb(233, 61, 61);
		public static readonly Color WELCOME_BACKGROUND = Xamarin.Forms.Color.FromHex("e7b963");
		/// <summary>
		/// Multiplying White's alpha by 0.35 gives white at 35% opacity.
		/// </summary>
		public static readonly Color QUARTER_TRANSPARENT_WHITE = Xamarin.Forms.Color.White.MultiplyAlpha(0.35);
		public static readonly Color SEMI_TRANSPARENT_BLACK = Xamarin.Forms.Color.Black.MultiplyAlpha(0.5);
		/// <summary>
		/// Alpha 100 of 255 is about 39% opacity black.
		/// </summary>
		public static readonly Color COLOR_SAFE_OVERLAY = Xamarin.Forms.Color.FromRgba(0, 0, 0, 100);
		public static readonly Color TRANSPARENT = Xamarin.Forms.Color.FromRgba(0, 0, 0, 0);
		/// <summary>
		/// Alpha 1 of 255 is nearly invisible but, unlike TRANSPARENT, not fully transparent.
		/// </summary>
		public static readonly Color TRANSPARENT_OVERLAY = Xamarin.Forms.Color.FromRgba(0, 0, 0, 1);
		/// <summary>
		/// Static field initializers run in textual order, so BRAND_DARK_GRAY must stay above this
		/// line; moved below, it would still be default when read here. The result is
		/// BRAND_DARK_GRAY at half of its alpha.
		/// </summary>
		public static readonly Color TEXT_GRAY_DISABLED = BRAND_DARK_GRAY.MultiplyAlpha(0.5);
		/// <summary>
		/// This uses the double overload, whose channels run from 0 to 1, so 0.75 is 75% opacity
		/// black.
		/// </summary>
		public static readonly Color MESSAGE_BOX_BACKGROUND = Xamarin.Forms.Color.FromRgba(0, 0, 0, 0.75);
		public static readonly Color INDICATOR_DESELECTED = Xamarin.Forms.Color.FromRgb(217, 217, 217);
		public static readonly Color COMMON_VIEW_BACKGROUND = Xamarin.Forms.Color.FromRgb(250, 250, 250);
		public static readonly Color MY_BAG_PRODUCT_NAME = Xamarin.Forms.Color.FromRgb(38, 38, 38);
		/// <summary>
		/// Alpha 127 of 255 is just under half opacity.
		/// </summary>
		public static readonly Color DIALOG_BACKGROUND = Xamarin.Forms.Color.FromRgba(0, 0, 0, 127);
		public static readonly Color WARM_GREY_TWO = Xamarin.Forms.Color.FromRgb(125, 125, 125);
		public static readonly Color WHITE_FIVE = Xamarin.Forms.Color.FromRgb(251, 251, 251);
		public static readonly Color CERULEAN_BLUE = Xamarin.Forms.Color.FromHex("007EE5");
		public static readonly Color LIGHT_GRAY = Xamarin.Forms.Color.FromHex("D6D6D6");
		public static readonly Color MEMBER_ELITE = Xamarin.Forms.Color.FromHex("D7BC83");

		/// <summary>
		/// The StateColors sets below take between one and four colors and refer to fields declared
		/// above them, so the same declaration-order rule applies.
		/// </summary>
		public static readonly StateColors COLOR_PICKER_ITEM = new StateColors(Xamarin.Forms.Color.Transparent, Xamarin.Forms.Color.Transparent, Xamarin.Forms.Color.Transparent, BRAND_GRAY);
		public static readonly StateColors COLOR_PICKER_ITEM_LABEL = new StateColors(BRAND_BLACK, BRAND_BLACK, BRAND_BLACK, BRAND_DARK_GRAY);
		public static readonly StateColors SIZE_PICKER_ITEM = new StateColors(Xamarin.Forms.Color.Transparent, BRAND_GRAY, BRAND_BLACK);
		public static readonly StateColors SIZE_PICKER_ITEM_LABEL = new StateColors(BRAND_BLACK, BRAND_WHITE, BRAND_WHITE, BRAND_GRAY);
		public static readonly StateColors TAB_BUTTON_TEXT = new StateColors(BRAND_BLACK, BRAND_RED, BRAND_RED, BRAND_BLACK);
		public static readonly StateColors COUNTRY_ITEM = new StateColors(Xamarin.Forms.Color.Transparent, Xamarin.Forms.Color.Transparent, BRAND_GRAY);
		public static readonly StateColors MORE_ITEM = new StateColors(Xamarin.Forms.Color.Transparent, BRAND_GRAY);
		public static readonly StateColors LINK_ITEM = new StateColors(Xamarin.Forms.Color.Transparent, BRAND_GRAY);
		public static readonly StateColors ADD_TO_BAG_BUTTON_BACKGROUND = new StateColors(BRAND_RED, BRAND_WHITE, BRAND_WHITE, BRAND_GRAY);
		public static readonly StateColors ADD_TO_BAG_BUTTON_TEXT = new StateColors(BRAND_WHITE, BRAND_RED);
		public static readonly StateColors STYLEIT_BUTTON_BACKGROUND = new StateColors(BRAND_BLACK, BRAND_BLACK, BRAND_WHITE, DISABLED_GRAY);
		public static readonly StateColors PICKER_BACKGROUND = new StateColors(BRAND_WHITE, BRAND_BLACK);
		public static readonly StateColors PICKER_LABEL = new StateColors(BRAND_BLACK, BRAND_WHITE);
		public static readonly StateColors GENDER_BUTTON_LABEL = new StateColors(BRAND_WHITE, BRAND_BLACK);
		public static readonly StateColors COMMON_TEXT_BLACK = new StateColors(BRAND_BLACK, BRAND_WHITE);
		public static readonly StateColors COMMON_BACKGROUND_WHITE = new StateColors(BRAND_WHITE, BRAND_BLACK);
		public static readonly StateColors AUTH_CHECK_BOX_BACKGROUND = new StateColors(Xamarin.Forms.Color.Transparent, BRAND_BLACK, BRAND_BLACK, Xamarin.Forms.Color.Transparent);
		public static readonly StateColors COMMON_BUTTON_TEXT = new StateColors(BRAND_BLACK, BRAND_WHITE);
		public static readonly StateColors COMMON_BUTTON_BACKGROUND = new StateColors(BRAND_WHITE, BRAND_BLACK);
		public static readonly StateColors BANNER_BUTTON_BACKGROUND = new StateColors(COLOR_SAFE_OVERLAY, BRAND_WHITE);
		public static readonly StateColors MY_BAG_CHECKOUT_BACKGROUND = new StateColors(BRAND_RED, BRAND_WHITE, BRAND_WHITE, DISABLED_GRAY);
		public static readonly StateColors BIG_BUTTON_LABEL = new StateColors(BRAND_WHITE);
		public static readonly StateColors WHITE_COMMON_BUTTON_TEXT = new StateColors(BRAND_WHITE, BRAND_BLACK);
		public static readonly StateColors UPDATE_BUTTON_BACKGROUND = new StateColors(BRAND_WHITE, BRAND_WHITE);
		public static readonly StateColors OPTIONS_MENU_ITEM_LABEL = new StateColors(BRAND_RED, BRAND_RED, BRAND_RED, BRAND_DARK_GRAY);


    }

	public static class Converters
	{
		/// <summary>
		/// The two flags are OR-ed, so bound text is both uppercased and trimmed by one converter.
		/// </summary>
		public static readonly IValueConverter UpperCase = new FormatTextValueConverter {
			Formatting = TextFormatting.UpperCase | TextFormatting.Trim
		};
		public static readonly IValueConverter Money = new FormatMoneyValueConverter();
        public static readonly IValueConverter SizeUpperCase = new SizeValueUpperCaseConverter();
        public static readonly IValueConverter SizeStyle = new SizeStyleConverter();
        public static readonly InverseBooleanConverter InverseBoolean = new InverseBooleanConverter();
    }

	public static class Fonts
	{
		/// <summary>
		/// These font names have no initializer and stay null until assigned at runtime, so any
		/// reader before that sees null.
		/// </summary>
		public static string LIGHT_FONT { get; set; }
		public static string MEDIUM_FONT { get; set; }
		public static string BOLD_FONT { get; set; }
	}

    public static class Images
    {
		public const string SPLASH_LOGO = "splash_logo";

		public const string COLLAPSIBLE_SECTION_CLOSED = "arrowDown";
		public const string COLLAPSIBLE_SECTION_OPENED = "arrowUp";
		public const string COLLAPSIBLE_SECTION_OPENED_DISABLED = "arrowUpDisabled";

		public const string CHECK_IMAGE = "check";

		/// <summary>
		/// The first two image slots are null; only the third names an image.
		/// </summary>
		public static readonly StateImages CHECK = new StateImages(null, null, "check_black");

		//toolbar images
		public static readonly StateImages SEARCH_BUTTON_STATE = new StateImages("search", "search");
		public static readonly StateImages SCAN_BUTTON_STATE = new StateImages("outline_photo_camera_black", "outline_photo_camera_black");

		/// <summary>
		/// Builds a four-slot set from one base name. For example, "shop" yields menu_icon_shop,
		/// menu_icon_shop_selected, menu_icon_shop_selected, menu_icon_shop, so the middle two
		/// slots share the selected image.
		/// </summary>
		private static StateImages CreateMenuImages(string imageName) => new StateImages(
			"menu_icon_" + imageName,
			"menu_icon_" + imageName + "_selected",
			"menu_icon_" + imageName + "_selected",
			"menu_icon_" + imageName);

		//menu images
		public static readonly StateImages MENU_SHOP_STATE = CreateMenuImages("shop");
        public static readonly StateImages MENU_BAG_STATE = CreateMenuImages("bag");
        public static readonly StateImages MENU_WISHLIST_STATE = CreateMenuImages("heart");
        public static readonly StateImages MENU_PROFILE_STATE = CreateMenuImages("profile");
        public static readonly StateImages MENU_LOYALTY_STATE = CreateMenuImages("loyalty");

		//common images
		public static readonly StateImages BACK_STATE = new StateImages("arrow_back", "arrow_back");
		public static readonly StateImages CLOSE_STATE = new StateImages("close", "close");
		public static readonly StateImages WISHLIST_HEART_STATE = new StateImages("heart_grey_no_fill", "heart_red_fill", "heart_red_fill", "heart_grey_no_fill");

		public static readonly StateImages SHARE = new StateImages("share");
        public static readonly StateImages SHARE_ENSEMBLE = new StateImages("share_blk");
        public static readonly StateImages RULER = new StateImages("ruler");
        public static readonly StateImages VIDEO = new StateImages("video");

		public const string WIFI = "wifi";
		public const string BAG_WHITE = "bag_white";
		public const string HEART_LARGE_WHITE_NO_FILL = "heart_no_fill_white";
		public const string CARET_DOWN = "caret_down";

		public static readonly StateImages HIDE_PASSWORD_STATE = new StateImages("hide_password", "hide_password");
		public static readonly StateImages SHOW_PASSWORD_STATE = new StateImages("show_password", "show_password");

		public const string SHOW_PASSWORD = "show_password";
		public const string HIDE_PASSWORD = "hide_password";

		public const string REMOVE_STATE = "icon_remove";

		public const string MOVE_TO_WISHLIST = "menu_icon_heart";

        public const string SHOP_BUTTON_FILTER = "filter";

		public const string SEARCH_BUTTON = "search";
		public const string HEART_LARGE = "heart_large";
        public const string SAD_BAG = "bag_sad";
		/// <summary>
		/// These are const strings, so this initializer does not depend on declaration order.
		/// </summary>
		public static readonly StateImages COLLAPSIBLE_SECTION_OPENED_IMAGES = new StateImages(COLLAPSIBLE_SECTION_OPENED, COLLAPSIBLE_SECTION_OPENED, COLLAPSIBLE_SECTION_OPENED, COLLAPSIBLE_SECTION_OPENED_DISABLED);
        public const string CHECK_MARK_LARGE = "check_mark_large";

        public const string COPY_IMAGE = "copy";

		public const string ARROW_DOWN_BLACK = "arrow_down_black";

		public const string VERTICAL_ELLIPSIS = "vertical_ellipsis";
		public const string CHEVRON = "chevron";
		public const string TILE_PLACEHOLDER = "tile_placeholder_obdeno";
    public const string CHEVRON_FWD = "chevron_fwd";
		public const string CLEAR_TEXT_FIELD = "clear_text_field";
	    public const string DELETE = "delete";
		public const string OBDENO_CHECK = "Obdeno_Check";
        public const string HANGER = "hanger";
		public const string ICON_AMERICAN_DISCOVER = "icon_american_discover";
        public const string ICON_AMERICAN_EXPRESS = "icon_american_express";
        public const string ICON_APPLE_PAY = "icon_apple_pay";
        public const string ICON_DINERSCLUB = "icon_dinersclub";
        public const string ICON_GOOGLE = "icon_google";
        public const string ICON_JCB = "icon_jcb";
        public const string ICON_MASTERCARD = "icon_mastercard";
        public const string ICON_PAYPAL = "icon_paypal";
        public const string ICON_UNIONPAY = "icon_unionpay";
        public const string ICON_VISA = "icon_visa";
        public const string KLARNA = "klarna";

	}

    /// <summary>
    /// Maps sizes measured on a fixed design canvas (640×1136 for phones, 1536×2048 for tablets)
    /// onto the real screen by proportion. The canvas axes swap in landscape.
    /// </summary>
    public static class VisualDesign
    {
        private const double TARGET_DESIGN_WIDTH_TABLET = 1536.0;
        private const double TARGET_DESIGN_HEIGHT_TABLET = 2048.0;
        private const double TARGET_DESIGN_WIDTH_PHONE = 640.0;
        private const double TARGET_DESIGN_HEIGHT_PHONE = 1136.0;

        /// <summary>
        /// Density and DeviceBounds stay zero until Initialize runs. Before that, every scaled
        /// width or height comes out 0.
        /// </summary>
        private static double Density;
        private static Size DeviceBounds;

        /// <summary>
        /// This is resolved from the container on every access, so DeviceHeight always uses the
        /// current safe-area insets.
        /// </summary>
        private static IScreen Screen => AppContainer.Resolve<IScreen>();

        public static void Initialize(
            double deviceWidth,
            double deviceHeight,
            double density)
        {
            // The height stored here is the full height; DeviceHeight later subtracts the insets.
            DeviceBounds = new Size(deviceWidth, deviceHeight);
            Density = density;
        }

        public static double DeviceHeight
        {
            get {
                var safeAreaInsets = Screen.SafeAreaInsets;
                // For example, a height of 812 with a top inset of 44 and a bottom inset of 34
                // gives 734.
                return DeviceBounds.Height - safeAreaInsets.Top - safeAreaInsets.Bottom;
            }
        }

        public static double DeviceWidth => DeviceBounds.Width;

        /// <summary>
        /// This compares the inset-reduced height, so a nearly square screen can count as landscape
        /// once the insets are removed.
        /// </summary>
        public static bool IsPortrait => DeviceHeight > DeviceWidth;

        /// <summary>
        /// In landscape the design width becomes the canvas height. A landscape phone therefore
        /// scales widths against 1136 rather than 640.
        /// </summary>
        public static double TargetDesignWidth => IsPortrait
            ? (IsTablet ? TARGET_DESIGN_WIDTH_TABLET : TARGET_DESIGN_WIDTH_PHONE)
            : (IsTablet ? TARGET_DESIGN_HEIGHT_TABLET : TARGET_DESIGN_HEIGHT_PHONE);

        public static double TargetDesignHeight => IsPortrait
            ? (IsTablet ? TARGET_DESIGN_HEIGHT_TABLET : TARGET_DESIGN_HEIGHT_PHONE)
            : (IsTablet ? TARGET_DESIGN_WIDTH_TABLET : TARGET_DESIGN_WIDTH_PHONE);

        /// <summary>
        /// Any idiom other than Tablet, including ones that are neither phone nor tablet, uses the
        /// phone canvas sizes.
        /// </summary>
        public static bool IsTablet => Device.Idiom == TargetIdiom.Tablet;

        public static bool IsPhone => Device.Idiom == TargetIdiom.Phone;

        /// <summary>
        /// Proportional mapping: on a portrait phone 320 wide, ScaleWidth(100) = 100 / 640 × 320 =
        /// 50.
        /// </summary>
        public static double ScaleWidth(double width) => width / TargetDesignWidth * DeviceWidth;
        public static double ScaleHeight(double height) => height / TargetDesignHeight * DeviceHeight;

        /// <summary>
        /// Only values greater than 1 are scaled; values of 1 or less, such as 0.5, 1 or negatives,
        /// are returned unchanged. So a width of 1 stays 1, while 2 becomes ScaleWidth(2).
        /// </summary>
        public static Rectangle ScaleBounds(Rectangle bounds) => new Rectangle(
            bounds.X > 1 ? ScaleWidth(bounds.X) : bounds.X,
            bounds.Y > 1 ? ScaleHeight(bounds.Y) : bounds.Y,
            bounds.Width > 1 ? ScaleWidth(bounds.Width) : bounds.Width,
            bounds.Height > 1 ? ScaleHeight(bounds.Height) : bounds.Height
        );

        /// <summary>
        /// Left and right follow the width ratio, while top and bottom follow the height ratio, so
        /// uneven screen proportions change the horizontal and vertical padding differently.
        /// </summary>
        public static Thickness ScalePadding(Thickness thickness) => new Thickness(
            ScaleWidth(thickness.Left),
            ScaleHeight(thickness.Top),
            ScaleWidth(thickness.Right),
            ScaleHeight(thickness.Bottom)
        );

        public static Thickness ScaleMargin(Thickness thickness) => new Thickness(
            ScaleWidth(thickness.Left),
            ScaleHeight(thickness.Top),
            ScaleWidth(thickness.Right),
            ScaleHeight(thickness.Bottom)
        );

        /// <summary>
        /// Kerning and font size both scale with width, so text keeps its proportion to the screen
        /// width, not its height.
        /// </summary>
        public static float ScaleFontKerning(float kerning) => (float) ScaleWidth(kerning);
        public static GridLength ScaleGridWidth(double width) => new GridLength(ScaleWidth(width));
        public static double ScaleHorizontalSpacing(double horizontalSpacing) => ScaleWidth(horizontalSpacing);
        public static double ScaleFontSize(double fontSize) => ScaleWidth(fontSize);
        public static double ScaleVerticalSpacing(double spacing) => ScaleHeight(spacing);
        public static double ScaleLineSpacing(double lineSpacing) => ScaleHeight(lineSpacing);

        /// <summary>
        /// This scales to device units first, then converts to pixels and truncates. ScaleWidth 50
        /// at density 2 gives 100, and 50.7 at density 1.5 gives 76.
        /// </summary>
        public static int ScalePixelWidth(double points) => (int) (ScaleWidth(points) * Density);
        /// <summary>
        /// Unlike ScalePixelWidth, this applies no design scaling; it only divides by density and
        /// truncates, so 101 at density 2 gives 50.
        /// </summary>
        public static int DescalePixelHeight(double points) => (int) (points / Density);

        /// <summary>
        /// Borders never go below 1, so a thin design border does not vanish when ScaleHeight
        /// shrinks it below 1.
        /// </summary>
        public static double ScaleBorderWidth(double borderWidth) => Math.Max(ScaleHeight(borderWidth), 1);
    }

	public class ConfigDefaultsProvider: IConfigDefaultsProvider
	{
		/// <summary>
		/// Any failure to open, read or parse the stream is caught and logged, and null is
		/// returned. Callers must therefore handle a null result, which can also come from JSON
		/// whose content is null.
		/// </summary>
		public async Task<DefaultConfigDto> LoadConfigDefaults()
		{
			try
			{
				var brandConfigDefaults = BrandStrings.ConfigDefaults;
				// The using block disposes the reader once the text has been read, whether the
				// parse then succeeds or throws.
				using (var streamReader = Platform.GetConfigStream(brandConfigDefaults))
				{
					var jsonRawData = await streamReader.ReadToEndAsync();
					return JsonConvert.DeserializeObject<DefaultConfigDto>(jsonRawData);
				}
			}
			catch (Exception e)
			{
				// Only the exception message is logged, at debug level; the exception does not
				// propagate.
				Logging.LogDebug($"could not read config defaults: {e.Message}");
			}

			return null;
		}
	}
}
