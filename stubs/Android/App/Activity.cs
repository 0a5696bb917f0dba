// Stand-in for Android.App.Activity: the screen Android creates and moves through its lifecycle.
using Android.Content;
using Android.Content.Res;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// The host drives the lifecycle through the Perform methods, which keep the state and call the
    /// overridable callbacks; the back key ends in MoveTaskToBack, which pauses and stops it.
    /// </summary>
    public class Activity
    {
        public Intent Intent { get; set; }

        public Resources Resources { get; } = new Resources();

        /// <summary>
        /// Where the activity is in its lifecycle.
        /// </summary>
        internal ActivityState State { get; private set; } = ActivityState.None;

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        /// <summary>
        /// Like Android 12 and later on a root activity: the app goes to the background.
        /// </summary>
        public virtual void OnBackPressed()
        {
            MoveTaskToBack(true);
        }

        public bool MoveTaskToBack(bool nonRoot)
        {
            PerformPause();
            PerformStop();
            return true;
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            State = ActivityState.Created;
            OnCreate(savedInstanceState);
        }

        internal void PerformStart()
        {
            State = ActivityState.Started;
            OnStart();
        }

        internal void PerformResume()
        {
            if (State == ActivityState.Resumed) return;
            State = ActivityState.Resumed;
            OnResume();
        }

        internal void PerformPause()
        {
            if (State != ActivityState.Resumed) return;
            State = ActivityState.Paused;
            OnPause();
        }

        internal void PerformStop()
        {
            if (State == ActivityState.Stopped) return;
            State = ActivityState.Stopped;
            OnStop();
        }
    }
}
