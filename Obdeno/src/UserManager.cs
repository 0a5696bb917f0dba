using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Holds the signed-in customer. The user, with token and password, is kept in the secure
    /// cache; the shopper's gender choice is kept in the user cache, where it also marks that the
    /// first run is over. A lapsed token is renewed by logging in again with the kept password.
    /// </summary>
    public class UserManager
    {
        private const string USER_KEY = "USER";
        private const string USER_GENDER_KEY = "USER_GENDER";

        private IOcapiShopApi OcapiApi => AppContainer.Resolve<IOcapiShopApi>();
        private IOcapiExApi OcapiExApi => AppContainer.Resolve<IOcapiExApi>();
        private IOcapiDataApi DataApi => AppContainer.Resolve<IOcapiDataApi>();
        private ISecureCache SecureCache => AppContainer.Resolve<ISecureCache>();
        private IUserCache UserCache => AppContainer.Resolve<IUserCache>();
        private IPreferencesService PrefsService => AppContainer.Resolve<IPreferencesService>();
        private ILocalAuthentication LocalAuthentication => AppContainer.Resolve<ILocalAuthentication>();

        private User _user;
        private bool _isUserLoaded;
        /// <summary>
        /// The device check runs once per app run; entering the password also counts.
        /// </summary>
        private bool _isLocallyAuthenticated;

        public event EventHandler<AuthEventArgs> LoggedIn;
        public event EventHandler<AuthEventArgs> LoggedOut;

        /// <summary>
        /// The kept user, or null. With forceRefresh a signed-in user's profile is read again from
        /// the server; token and password are carried over.
        /// </summary>
        public async Task<User> GetUser(bool forceRefresh)
        {
            if (!_isUserLoaded)
            {
                try
                {
                    _user = await SecureCache.GetObject<User>(USER_KEY);
                }
                catch (KeyNotFoundException)
                {
                    _user = null;
                }

                _isUserLoaded = true;
            }

            if (forceRefresh && _user?.Token != null)
            {
                var customer = await OcapiApi.GetCustomer();
                customer.Token = _user.Token;
                customer.Password = _user.Password;
                await SaveUser(customer);
            }

            return _user;
        }

        public async Task<bool> IsLoggedIn()
        {
            return (await GetUser(false))?.Token != null;
        }

        /// <summary>
        /// The signed-in user for pages that need an account. When the shopper chose device login,
        /// the device check runs first; a failed check returns null.
        /// </summary>
        public async Task<User> GetAuthenticatedUser()
        {
            var user = await GetUser(false);
            if (user?.Token != null && !_isLocallyAuthenticated && PrefsService.GetUseLocalAuthentication()
                && LocalAuthentication.CanUseLocalAuthentication)
            {
                MessagingCenter.Send(this, Messages.BEGIN_LOCAL_AUTH);
                var isAuthenticated = LocalAuthentication.Authenticate();
                MessagingCenter.Send(this, Messages.END_LOCAL_AUTH);

                if (!isAuthenticated)
                {
                    return null;
                }

                _isLocallyAuthenticated = true;
            }

            return user;
        }

        public async Task<User> Login(string email, string password)
        {
            var user = await OcapiApi.LogIn(email, password);
            await SaveUser(user);
            _isLocallyAuthenticated = true;

            LoggedIn?.Invoke(this, new AuthEventArgs());

            return user;
        }

        /// <summary>
        /// The new account comes back with its token, so the shopper is signed in from here on.
        /// LoggedIn is left to the Login that sign-up runs next, so listeners run once.
        /// </summary>
        public async Task<User> RegisterUser(User user)
        {
            var registeredUser = await OcapiApi.RegisterUser(user);
            await SaveUser(registeredUser);
            _isLocallyAuthenticated = true;

            return registeredUser;
        }

        /// <summary>
        /// A failed server sign-out is only logged; the user is dropped locally either way.
        /// </summary>
        public async Task Logout()
        {
            try
            {
                var user = await GetUser(false);
                await OcapiApi.SignOut(user);
            }
            catch (Exception e)
            {
                Logging.LogError("Error signing out", e);
            }

            await ClearUserCache();
        }

        /// <summary>
        /// The profile is sent with the signed-in token; the server's copy comes back and is kept.
        /// </summary>
        public async Task<User> UpdateUser(User user)
        {
            var current = await GetUser(false);
            user.Token = user.Token ?? current?.Token;
            var updatedUser = await OcapiApi.UpdateUser(user);
            updatedUser.Token = current?.Token;
            updatedUser.Password = current?.Password;
            await SaveUser(updatedUser);

            return updatedUser;
        }

        public async Task DeleteUser()
        {
            var user = await GetUser(false);
            await DataApi.DeleteCustomer(user.CustomerNo);
            await ClearUserCache();
        }

        public async Task<bool> ResetPassword(string email, bool migration)
        {
            return await OcapiApi.ResetPassword(email, migration);
        }

        /// <summary>
        /// Legacy accounts are moved over by a password reset in migration mode.
        /// </summary>
        public async Task MigrateAccount(string email)
        {
            await OcapiApi.ResetPassword(email, true);
        }

        public async Task<Registered> IsEcomUser(string email)
        {
            return await OcapiExApi.IsRegisteredUser(email);
        }

        /// <summary>
        /// Logs in again with the kept email and password; null when that fails.
        /// </summary>
        public async Task<User> RefreshToken(User user)
        {
            try
            {
                var refreshedUser = await OcapiApi.LogIn(user.Email, user.Password);
                await SaveUser(refreshedUser);
                return refreshedUser;
            }
            catch (Exception e)
            {
                Logging.LogError("Error refreshing token", e);
            }

            return null;
        }

        /// <summary>
        /// Removes only the user entry; other entries, the gender choice among them, stay. Raises
        /// LoggedOut when a user was removed.
        /// </summary>
        public async Task ClearUserCache()
        {
            var user = await GetUser(false);

            await SecureCache.InvalidateObject<User>(USER_KEY);
            _user = null;
            _isLocallyAuthenticated = false;

            if (user != null)
            {
                LoggedOut?.Invoke(this, new AuthEventArgs());
            }
        }

        public async Task<Gender> GetUserGender()
        {
            try
            {
                return await UserCache.GetObject<Gender>(USER_GENDER_KEY);
            }
            catch (KeyNotFoundException)
            {
                return Gender.Undefined;
            }
        }

        /// <summary>
        /// Keeps the choice on the device and on the kept user.
        /// </summary>
        public async Task SaveUserGender(Gender gender)
        {
            await UserCache.InsertObject(USER_GENDER_KEY, gender);

            var user = await GetUser(false);
            if (user != null)
            {
                user.Gender = gender;
                await SecureCache.InsertObject(USER_KEY, user);
            }
        }

        /// <summary>
        /// Writes the gender to the signed-in customer's profile on the server.
        /// </summary>
        public async Task SetGender(Gender gender)
        {
            var user = await GetUser(false);
            if (user?.Token != null)
            {
                user.Gender = gender;
                try
                {
                    await UpdateUser(user);
                }
                catch (Exception e)
                {
                    Logging.LogError("Error saving gender", e);
                }
            }
        }

        /// <summary>
        /// A profile without a gender takes the one chosen on the device.
        /// </summary>
        private async Task SaveUser(User user)
        {
            if (user.Gender == Gender.Undefined)
            {
                user.Gender = await GetUserGender();
            }

            _user = user;
            _isUserLoaded = true;
            await SecureCache.InsertObject(USER_KEY, user);
        }
    }
}
