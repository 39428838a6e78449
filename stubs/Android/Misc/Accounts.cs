// Stand-in of the Android host: Android.Accounts. Accounts and passwords are kept in
// accounts.json in the app's data folder; no account authenticator is installed.
using System.Text.Json;
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;
using Java.Util.Concurrent;

namespace Android.Accounts
{
    public class Account : Java.Lang.Object
    {
        public Account(string name, string type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public string Type { get; }

        public override bool Equals(object obj) => obj is Account other && other.Name == Name && other.Type == Type;

        public override int GetHashCode() => HashCode.Combine(Name, Type);
    }

    public class AuthenticatorException : Java.Lang.Exception
    {
        public AuthenticatorException(string message) : base(message)
        {
        }
    }

    public interface IAccountManagerCallback
    {
        void Run(IAccountManagerFuture future);
    }

    public interface IAccountManagerFuture
    {
        bool IsCancelled { get; }

        Java.Lang.Object GetResult(long timeout, TimeUnit unit);

        Task<Java.Lang.Object> GetResultAsync(long timeout, TimeUnit unit);
    }

    public class AccountManager : Java.Lang.Object
    {
        private static readonly object _lock = new object();

        private AccountManager()
        {
        }

        public static AccountManager Get(Context context) => new AccountManager();

        public Account[] GetAccountsByType(string type)
        {
            return Read().Where(a => a.Type == type).Select(a => new Account(a.Name, a.Type)).ToArray();
        }

        public bool AddAccountExplicitly(Account account, string password, Bundle userdata)
        {
            lock (_lock)
            {
                var accounts = Read();
                if (accounts.Any(a => a.Name == account.Name && a.Type == account.Type))
                {
                    return false;
                }
                accounts.Add(new StoredAccount { Name = account.Name, Type = account.Type, Password = password });
                Write(accounts);
                return true;
            }
        }

        public void SetPassword(Account account, string password)
        {
            lock (_lock)
            {
                var accounts = Read();
                var stored = accounts.FirstOrDefault(a => a.Name == account.Name && a.Type == account.Type);
                if (stored != null)
                {
                    stored.Password = password;
                    Write(accounts);
                }
            }
        }

        public IAccountManagerFuture RemoveAccount(Account account, IAccountManagerCallback callback, Handler handler)
        {
            bool removed;
            lock (_lock)
            {
                var accounts = Read();
                removed = accounts.RemoveAll(a => a.Name == account.Name && a.Type == account.Type) > 0;
                Write(accounts);
            }
            // Callback and handler are ignored, and the future holds its result at once. On
            // Android the callback runs on the handler when removal finishes, so code that waits
            // for that callback is never called here.
            return new Future(new Java.Lang.Boolean(removed), null);
        }

        /// <summary>Needs the account type's authenticator, which the stand-in does not have: the future fails.</summary>
        public IAccountManagerFuture GetAuthToken(Account account, string authTokenType, Bundle options, Activity activity, IAccountManagerCallback callback, Handler handler)
        {
            // The callback is not called here either. Android runs it with the finished future.
            return new Future(null, new AuthenticatorException("No authenticator for account type " + account.Type));
        }

        /// <summary>Needs the account type's authenticator, which the stand-in does not have: the future fails.</summary>
        public IAccountManagerFuture AddAccount(string accountType, string authTokenType, string[] requiredFeatures, Bundle addAccountOptions, Activity activity, IAccountManagerCallback callback, Handler handler)
        {
            return new Future(null, new AuthenticatorException("No authenticator for account type " + accountType));
        }

        private static string FilePath => Path.Combine(AppData.Folder, "accounts.json");

        private static List<StoredAccount> Read()
        {
            lock (_lock)
            {
                return File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<List<StoredAccount>>(File.ReadAllText(FilePath)) ?? new List<StoredAccount>()
                    : new List<StoredAccount>();
            }
        }

        private static void Write(List<StoredAccount> accounts) => File.WriteAllText(FilePath, JsonSerializer.Serialize(accounts));

        private sealed class StoredAccount
        {
            public string Name { get; set; }

            public string Type { get; set; }

            public string Password { get; set; }
        }

        private sealed class Future : IAccountManagerFuture
        {
            private readonly Java.Lang.Object _result;
            private readonly System.Exception _error;

            public Future(Java.Lang.Object result, System.Exception error)
            {
                _result = result;
                _error = error;
            }

            public bool IsCancelled => false;

            /// <summary>
            /// Timeout and unit are ignored, because the outcome is fixed when the future is made.
            /// Android's getResult blocks until the operation ends or the timeout passes.
            /// </summary>
            public Java.Lang.Object GetResult(long timeout, TimeUnit unit) => _error == null ? _result : throw _error;

            public Task<Java.Lang.Object> GetResultAsync(long timeout, TimeUnit unit) => Task.Run(() => GetResult(timeout, unit));
        }
    }
}
