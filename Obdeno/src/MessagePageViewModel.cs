/*
 * Backs a page that shows one message text and image, both set in the constructor and held as
 * observable properties. A tap bound to PageTappedCommand raises CancelRequested. The model closes
 * nothing itself; whoever subscribes decides what cancelling means.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obdeno
{
    public class MessagePageViewModel : PageViewModel
    {
        private string _message;

        private string _image;

        protected override string ScreenName {
            get { return "Message"; }
        }

        #region Constructors

        public MessagePageViewModel(string message, string image)
        {
            Message = message;
            Image = image;
        }

        /// <summary>
        /// Raised with this model as sender and empty args on each tap; with no subscriber the
        /// null-conditional invoke does nothing.
        /// </summary>
        public event EventHandler CancelRequested;

        protected void OnCancelRequested()
        {
            CancelRequested?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Public Properties

        public string Message {
            get { return _message; }
            set { SetProperty (ref _message, value, nameof (Message)); }
        }

        public string Image {
            get { return _image; }
            set { SetProperty(ref _image, value, nameof(Image)); }
        }
        #endregion

        #region Commands
        /// <summary>
        /// A new Command is built on every read of this property.
        /// </summary>
        public ICommand PageTappedCommand => new Command(PageTapped);
        #endregion

        #region Private Methods
        private void PageTapped()
        {
            OnCancelRequested();
        }
        #endregion
    }
}
