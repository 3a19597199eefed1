namespace Ocean.Launcher.Models
{
    public enum WindowType
    {
        Main = 0,
        Login,
        /// <summary>
        /// Sign-in child window of Login or ContentLogin.
        /// </summary>
        LoginInner,
        Logout,
        Update,
        ContentLogin,
        Install,
        Dialog,
        Social,
    }
}
