// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: hosts a Xamarin.Forms Application in an activity.
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Passes the activity lifecycle to the application: the first start sends Start, every pause
    /// Sleep, every resume after the first Resume. The loaded application's MainPage is what the
    /// host shows.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application _application;
        private bool _startSent;
        private bool _resumedBefore;

        protected void LoadApplication(Application application)
        {
            _application = application;
            Application.SetCurrentApplication(application);
        }

        protected internal override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            if (_startSent || _application == null) return;
            _startSent = true;
            _application.SendStart();
        }

        protected internal override void OnResume()
        {
            base.OnResume();
            if (_resumedBefore) _application?.SendResume();
            _resumedBefore = true;
        }

        protected internal override void OnPause()
        {
            _application?.SendSleep();
            base.OnPause();
        }

        protected internal override void OnStop()
        {
            base.OnStop();
        }

        /// <summary>
        /// The main page may handle the back key itself; otherwise the app goes to the background.
        /// </summary>
        public override void OnBackPressed()
        {
            if (_application?.MainPage?.SendBackButtonPressed() == true) return;
            base.OnBackPressed();
        }
    }
}
