/*
 * Holds one tab's state for a tab bar: title, images, selection, visibility, badge and a factory
 * for its content. The tab's creator supplies the CreateContent and ReadBadgeValue delegates.
 * UpdateBadgeValue pulls the current count through ReadBadgeValue into BadgeValue, whose setter
 * notifies bindings.
 */
using System;
using Xamarin.Forms;

namespace Obdeno
{
    public class TabViewModel : ViewModelBase
    {
        string _title;
        IStateImages _images;
        bool _isSelected;
        /// <summary>
        /// Tabs start out visible.
        /// </summary>
        bool _isVisible = true;
        int _badgeValue;
        bool _badgeBlink;

        public TabViewModel()
        {
        }

        public TabType Type { get; set; }
        /// <summary>
        /// Kept separately from Title; nothing here derives Title from it.
        /// </summary>
        public string TitleKey { get; set; }
        public string Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value);
            }
        }
        public IStateImages Images
        {
			get => _images;
			set
			{
				SetProperty(ref _images, value);
			}
		}

        public bool BadgeBlink
        {
            get => _badgeBlink;
            set
            {
                SetProperty(ref _badgeBlink, value);
            }
        }

        /// <summary>
        /// Factory that creates the tab's root page when invoked.
        /// </summary>
        public Func<PageBase> CreateContent { get; set; }
        /// <summary>
        /// Source of the badge count, read only when UpdateBadgeValue runs.
        /// </summary>
        public Func<int> ReadBadgeValue { get; set; }
        public NavigationPage Page { get; set; }
        public bool RequiresAuthentication { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetProperty(ref _isSelected, value);
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                SetProperty(ref _isVisible, value);
            }
        }

        public int BadgeValue
        {
            get => _badgeValue;
            set
            {
                SetProperty(ref _badgeValue, value);
            }
        }

        public void UpdateBadgeValue()
        {
            // Does nothing when no reader was supplied, so BadgeValue keeps its previous value.
            if (ReadBadgeValue != null)
                BadgeValue = ReadBadgeValue();
        }
    }
}
