/*
 * Builds a loyalty comparison grid in code inside the XAML-declared table layout. The grid has a
 * header row of tier names and spend thresholds, a row of reward amounts, and one row per benefit
 * marking which tiers include it. The program data comes from StaticConfigurationManager at
 * construction. A LANGUAGE_CHANGED message reloads that data, clears the table and rebuilds every
 * row, so localized titles and names refresh. Each row is a horizontal StackLayout with a
 * fixed-width title cell followed by one cell per tier, in LoyaltyTiers order.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obdeno
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoyaltyOffersTableView : ContentView
	{
		/// <summary>
		/// Every row builder reads this field, so RefreshData must run before InitializeTable, as
		/// both the constructor and OnLanguageChanged do.
		/// </summary>
		LoyaltyProgram _loyaltyProgram;

		/// <summary>
		/// Every tier cell requests this same small width and uses FillAndExpand, so each
		/// horizontal row shares its leftover space across the tier cells and the columns line up
		/// from row to row.
		/// </summary>
		const int BOGUS_WIDTH = 10;

		RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();

		public LoyaltyOffersTableView()
		{
			InitializeComponent();
			RefreshData();
			InitializeTable();

			MessagingCenter.Subscribe<Application>(this, Messages.LANGUAGE_CHANGED, (sender) =>
			{
				OnLanguageChanged();
			});
		}

		void RefreshData()
		{
			_loyaltyProgram = StaticConfigurationManager.GetLoyaltyProgram();
		}

		void OnLanguageChanged()
		{
			RefreshData();
			// The old rows are cleared before rebuilding; without this the fresh rows would be
			// appended below the previous ones.
			table.Children.Clear();
			InitializeTable();
		}

		void InitializeTable()
		{
			InitializeHeader();
			InitializeRewardsRow();
			InitializePerksRows();
		}

		void InitializeHeader()
		{
			var headerRowView = CreateRowView(Colors.BRAND_BLACK);
			headerRowView.Children.Add(CreateTitleCell("HeaderText", LocalizationService.GetText("SpendPerCalendarYear"), Colors.BRAND_BLACK));

			foreach (var level in _loyaltyProgram.LoyaltyTiers)
			{
				headerRowView.Children.Add(CreateHeaderCell(level));
			}

			table.Children.Add(headerRowView);
		}

		void InitializeRewardsRow()
		{
			var rewardsRowView = CreateRowView(Colors.BRAND_GRAY);
			rewardsRowView.Children.Add(CreateTitleCell("RowTitleText", LocalizationService.GetText("RewardForEvery"), Colors.BRAND_WHITE));

			foreach (var level in _loyaltyProgram.LoyaltyTiers)
			{
				// The region's price format is applied to the tier's reward, the same way header
				// cells format the tier's spend amount.
				var priceFormat = string.Format(RegionMgr.GetPriceFormat(), level.Reward);
				rewardsRowView.Children.Add(CreateRowCell(priceFormat));
			}

			table.Children.Add(rewardsRowView);
		}

		void InitializePerksRows()
		{
			foreach (var perk in _loyaltyProgram.Benefits)
			{
				var perkRowView = CreateRowView(Colors.BRAND_GRAY);
				perkRowView.Children.Add(CreateTitleCell("RowTitleText", perk.Name, Colors.BRAND_WHITE));
				// Starts false for each perk and stays true once the tier whose Id equals the
				// perk's LevelId is reached. For tiers A, B, C and a perk on B, the cells read
				// empty, check, check; if no tier matches, the row has no checks.
				var levelHas = false;

				foreach (var level in _loyaltyProgram.LoyaltyTiers)
				{
					if (!levelHas)
						levelHas = level.Id == perk.LevelId; //once we find it we set the value so all the circles after will be set
					
					perkRowView.Children.Add(CreatePerkCell(levelHas));
				}

				table.Children.Add(perkRowView);
			}
		}

		View CreateHeaderCell(LoyaltyTier level)
		{
			var headerStackLayout = new StackLayout();

			headerStackLayout.Padding = VisualDesign.ScalePadding(20);
			headerStackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
			headerStackLayout.WidthRequest = BOGUS_WIDTH;
			headerStackLayout.Spacing = 2;

			var levelName = new Label
			{
				Style = (Style)Resources["LevelNameText"],
				Text = level.Name,
				VerticalOptions = LayoutOptions.Fill,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center
			};

			headerStackLayout.Children.Add(levelName);

			var levelAmount = new Label
			{
				Style = (Style)Resources["LevelAmountText"],
				Text = string.Format(RegionMgr.GetPriceFormat(), level.Amount),
				VerticalOptions = LayoutOptions.Fill,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center

			};

			headerStackLayout.Children.Add(levelAmount);

			return headerStackLayout;
		}

		StackLayout CreateRowView(Color backgroundColor)
		{
			var stackLayout = new StackLayout();

			stackLayout.BackgroundColor = backgroundColor;
			// All rows share this scaled height, and the 1-unit spacing lets the row's background
			// color show between cells as a divider.
			stackLayout.HeightRequest = VisualDesign.ScaleHeight(110);
			stackLayout.Orientation = StackOrientation.Horizontal;
			stackLayout.Spacing = 1;

			return stackLayout;
		}

		/// <summary>
		/// Title cells have a fixed scaled width and do not expand, so the tier cells take what
		/// remains. The color passed in fills the cell behind the label.
		/// </summary>
		View CreateTitleCell(string style, string text, Color color)
		{
			return new ContentView
			{
				WidthRequest = VisualDesign.ScaleWidth(188),
				Padding = VisualDesign.ScalePadding(new Thickness(20, 0, 0, 0)),
				BackgroundColor = color,
				Content = new Label
				{
					Style = (Style)Resources[style],
					Text = text,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.Start
				}
			};
		}

		View CreateRowCell(string text)
		{
			return new Label
			{
				WidthRequest = BOGUS_WIDTH,
				Style = (Style)Resources["RowCellText"],
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = text,
				BackgroundColor = Colors.BRAND_WHITE,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center
			};
		}

		/// <summary>
		/// Tiers without the perk still get a cell, with a null image source, so every row keeps
		/// one cell per tier. The vertical padding sizes the check within the row height.
		/// </summary>
		View CreatePerkCell(bool levelHas)
		{
			return new ContentView
			{
				WidthRequest = BOGUS_WIDTH,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = VisualDesign.ScalePadding(new Thickness(0, 45, 0, 45)),
				BackgroundColor = Colors.BRAND_WHITE,
				Content = new Image
				{
					Source = levelHas ? Images.OBDENO_CHECK : null
				}
			};
		}
	}
}
