// Stand-in for the Akavache SDK: the three shared caches and their shutdown.
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace Akavache
{
    /// <summary>
    /// The app-wide caches, each kept in its own file under the folder named by ApplicationName.
    /// </summary>
    public static class BlobCache
    {
        /// <summary>
        /// The folder name below LocalApplicationData; set by Registrations.Start.
        /// </summary>
        public static string ApplicationName { get; set; } = "Akavache";

        public static IBlobCache LocalMachine { get; set; } = new FileBlobCache("LocalMachine");

        public static IBlobCache UserAccount { get; set; } = new FileBlobCache("UserAccount");

        /// <summary>
        /// Kept as plain JSON like the others (no encryption in this stand-in).
        /// </summary>
        public static IBlobCache Secure { get; set; } = new FileBlobCache("Secure");

        /// <summary>
        /// Flushes every cache; they stay usable afterwards.
        /// </summary>
        public static IObservable<Unit> Shutdown()
        {
            LocalMachine.Flush();
            UserAccount.Flush();
            Secure.Flush();
            return Observable.Return(Unit.Default);
        }
    }
}
