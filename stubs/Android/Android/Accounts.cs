// Stand-in for Mono.Android's Android.Accounts: accounts on the phone (kept in Android.Device.Accounts)
// and the authenticator base that an app's account service overrides.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.Accounts
{
    public partial class Account : Java.Lang.Object, IParcelable
    {
        public Account(string name, string type) { Name = name; Type = type; }
        public string Name { get; }
        public string Type { get; }
        public override bool Equals(object obj) => obj is Account a && a.Name == Name && a.Type == Type;
        public override int GetHashCode() => (Name + "/" + Type).GetHashCode();
        public override string ToString() => "Account {name=" + Name + ", type=" + Type + "}";
    }

    public partial class AccountManager : Java.Lang.Object
    {
        internal AccountManager() { }
        public static AccountManager Get(Context context) => (AccountManager)Host.GetSystemService(Context.AccountService);

        /// <summary>
        /// Returns every account in Device.Accounts; Android returns only the accounts the caller
        /// may see.
        /// </summary>
        public Account[] GetAccounts() => Device.Accounts.ToArray();
        public Account[] GetAccountsByType(string type) => Device.Accounts.Where(a => a.Type == type).ToArray();
        /// <summary>
        /// The password and userdata are ignored here. A null account gives false in this stub,
        /// where Android throws IllegalArgumentException. Android also refuses callers that are not
        /// the authenticator for the account type, which this stub does not check.
        /// </summary>
        public bool AddAccountExplicitly(Account account, string password, Bundle userdata)
        {
            if (account == null || Device.Accounts.Contains(account)) return false;
            Device.Accounts.Add(account);
            return true;
        }
        public bool RemoveAccountExplicitly(Account account) => Device.Accounts.Remove(account);
    }

    public partial class AccountAuthenticatorResponse : Java.Lang.Object, IParcelable
    {
        public Bundle Result { get; private set; }
        public int? ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }
        public void OnResult(Bundle result) => Result = result;
        public void OnError(int errorCode, string errorMessage) { ErrorCode = errorCode; ErrorMessage = errorMessage; }
    }

    public abstract partial class AbstractAccountAuthenticator : Java.Lang.Object
    {
        public AbstractAccountAuthenticator(Context context) { Context = context; }
        internal Context Context { get; }
        public IBinder IBinder => binder ??= new AuthenticatorBinder(this);
        IBinder binder;

        public abstract Bundle EditProperties(AccountAuthenticatorResponse response, string accountType);
        public abstract Bundle AddAccount(AccountAuthenticatorResponse response, string accountType, string authTokenType, string[] requiredFeatures, Bundle options);
        public abstract Bundle ConfirmCredentials(AccountAuthenticatorResponse response, Account account, Bundle options);
        public abstract Bundle GetAuthToken(AccountAuthenticatorResponse response, Account account, string authTokenType, Bundle options);
        public abstract string GetAuthTokenLabel(string authTokenType);
        public abstract Bundle UpdateCredentials(AccountAuthenticatorResponse response, Account account, string authTokenType, Bundle options);
        public abstract Bundle HasFeatures(AccountAuthenticatorResponse response, Account account, string[] features);

        internal sealed class AuthenticatorBinder : Binder
        {
            internal AuthenticatorBinder(AbstractAccountAuthenticator authenticator) { Authenticator = authenticator; }
            internal AbstractAccountAuthenticator Authenticator { get; }
        }
    }
}

namespace Android
{
    public static partial class Device
    {
        static List<global::Android.Accounts.Account> accounts;
        /// <summary>The accounts on the phone (Settings > Accounts).</summary>
        public static List<global::Android.Accounts.Account> Accounts
        {
            get
            {
                if (accounts == null) { accounts = new(); Host.Reset_ += () => accounts.Clear(); }
                return accounts;
            }
        }
    }
}
