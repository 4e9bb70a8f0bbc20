// Stand-in for the OneDrive (SkyDrive) client the save-management screen uses for cloud backups.
// The cloud service cannot be reached from here: every sign-in fails with an error, nobody is ever
// logged in, and transfers end at once with an error. Compiled into ProjectOne (ProjectOne.csproj).
using System;
using System.Threading;

namespace ProjectOne
{
    public class LoginCompletedResult : EventArgs
    {
        public Exception Error;
    }

    public class SkydriveClient : IDisposable
    {
        static readonly Exception unreachable = new InvalidOperationException("OneDrive is not reachable from this machine.");

        public event EventHandler<LoginCompletedResult> LoginCompleted;
        public Exception Error { get; private set; }

        public void Login(Action<object> timeoutCallback)
        {
            Error = unreachable;
            LoginCompleted?.Invoke(this, new LoginCompletedResult { Error = unreachable });
        }

        public void Logout() { }

        public void DownloadFile(string remotePath, string localPath, AutoResetEvent done) { Error = unreachable; done.Set(); }

        public void UploadFile(string localPath, string remotePath, AutoResetEvent done) { Error = unreachable; done.Set(); }

        public void Clear() { Error = null; LoginCompleted = null; }

        public void Dispose() { Clear(); }
    }

    public static class SkydriveConstants
    {
        public static SkydriveClient client = new SkydriveClient();
        public static bool isLoggedIn => false;
        public static void LoadCredentials() { }
        public static void SaveCredentials() { }
        public static void clear_saved_credentials() { }
    }
}
