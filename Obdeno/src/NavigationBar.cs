/*
 * A navigation bar control built from XAML that binds to itself, so its markup reads the
 * visibility flags, title padding and commands directly from this instance. Back navigation pops
 * the page stack when the navigation service allows it and otherwise dismisses a modal, while
 * close always dismisses a modal. The title and slot properties write into named XAML elements and
 * do nothing until InitializeComponent has created them.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obdeno
{
	[XamlFilePath("Controls/NavigationBar.xaml")]
	public partial class NavigationBar : AbsoluteLayout
	{
		public static readonly double HEIGHT = 84;

		Thickness _titlePadding;
		bool _isBackButtonVisible;
		bool _isCloseButtonVisible;

		private INavigationService NavService => AppContainer.Resolve<INavigationService>();

		public NavigationBar()
		{
			// Commands are assigned before BindingContext because these properties raise no change
			// notification, so bindings would not pick up a later assignment.
			this.NavigateBackCommand = new Command(this.NavigateBack);
			this.CloseCommand = new Command(this.Close);

			this.InitializeComponent();

			this.BindingContext = this;

			var statusBarHeight = AppContainer.Resolve<IScreen>().NavBarOffset;

			this.Padding = new Thickness(0, statusBarHeight, 0, 0);
			// For example, a status bar offset of 20 gives ScaleHeight(84) + 20, and the padding
			// above keeps content below that offset.
			this.HeightRequest = VisualDesign.ScaleHeight(HEIGHT) + statusBarHeight;

			this.MinimumHeightRequest = this.HeightRequest;
		}

		public Thickness TitlePadding
		{
			get => this._titlePadding;
			set
			{
				// Equal values return early so bindings are not notified of a change that did not
				// happen.
				if(this._titlePadding == value)
				{
					return;
				}

				this._titlePadding = value;
				this.OnPropertyChanged(nameof(this.TitlePadding));
			}
		}

		public bool IsBackButtonVisible
		{
			get => this._isBackButtonVisible;
			set
			{
				if(this._isBackButtonVisible == value)
				{
					return;
				}

				this._isBackButtonVisible = value;
				this.OnPropertyChanged(nameof(this.IsBackButtonVisible));
			}
		}

		public bool IsCloseButtonVisible
		{
			get => this._isCloseButtonVisible;
			set
			{
				if(this._isCloseButtonVisible == value)
				{
					return;
				}

				this._isCloseButtonVisible = value;
				this.OnPropertyChanged(nameof(this.IsCloseButtonVisible));
			}
		}

		public ICommand NavigateBackCommand { get; private set; }
		public ICommand CloseCommand { get; private set; }

		public string Title
		{
			get => this.titleLabel?.Text;
			set
			{
				if(this.titleLabel?.Text == value)
				{
					return;
				}

				// The text goes straight to the label, so no property change is raised for Title.
				this.titleLabel.Text = value;
			}
		}

		public View TitleView
		{
			get => this.titleContent?.Content;
			set
			{
				// A view assigned before the XAML content exists is dropped.
				if(this.titleContent == null)
				{
					return;
				}

				this.titleContent.Content = value;
			}
		}

		public View AdditionalLeftButton
		{
			get => this.additionalLeftButtonContent?.Content;
			set
			{
				if(this.additionalLeftButtonContent == null)
				{
					return;
				}

				this.additionalLeftButtonContent.Content = value;
			}
		}

		public View AdditionalCenterRightButton
		{
			get => this.additionalCenterRightButtonContent?.Content;
			set
			{
				if(this.additionalCenterRightButtonContent == null)
				{
					return;
				}

				this.additionalCenterRightButtonContent.Content = value;
			}
		}

		public View AdditionalRightButton
		{
			get => this.additionalRightButtonContent?.Content;
			set
			{
				if(this.additionalRightButtonContent == null)
				{
					return;
				}

				this.additionalRightButtonContent.Content = value;
			}
		}

		async void NavigateBack()
		{
			try
			{
				// With pages on the stack the top one is popped; otherwise the bar is assumed to
				// sit in a modal and closes it.
				if(await this.NavService.CanPopPageAsync())
				{
					await this.NavService.PopPageAsync();
				}
				else
				{
					await this.NavService.PopModalAsync(true);
				}
			}
			catch(Exception e)
			{
				// The async void handler reports failures here, since no caller can await it to
				// catch them.
				App.HandleLocalizedException("UnableToLoadPageContent", e);
			}
		}

		async void Close()
		{
			try
			{
				await this.NavService.PopModalAsync(true);
			}
			catch(Exception e)
			{
				App.HandleLocalizedException("UnableToLoadPageContent", e);
			}
		}
	}
}
