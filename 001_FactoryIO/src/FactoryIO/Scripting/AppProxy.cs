namespace FactoryIO.Scripting
{
    /// <summary>
    /// The script console's "app": the settings that config.cfg writes, mods and quitting are public; the name,
    /// version and system information the windows show, and the quit that skips the unsaved-scene prompt, are
    /// internal.
    /// </summary>
    public class AppProxy
    {
        private readonly App _app;

        internal AppProxy(App app)
        {
            _app = app;
        }

        public bool log_to_console
        {
            get { return _app.LogToConsole; }
            set { _app.LogToConsole = value; }
        }

        public bool online
        {
            get { return _app.Online; }
            set { _app.Online = value; }
        }

        public bool local_feed
        {
            get { return _app.LocalFeed; }
            set { _app.LocalFeed = value; }
        }

        public string web_server_url
        {
            get { return _app.WebServerUrl; }
            set { _app.WebServerUrl = value; }
        }

        public bool web_server
        {
            get { return _app.WebServer; }
            set { _app.WebServer = value; }
        }

        public bool run_in_background
        {
            get { return _app.RunInBackground; }
            set { _app.RunInBackground = value; }
        }

        public void load_mod(string name, string password)
        {
            _app.LoadMod(name, password);
        }

        public void quit()
        {
            _app.Quit();
        }

        internal void force_quit()
        {
            _app.ForceQuit();
        }

        internal string name
        {
            get { return _app.Name; }
        }

        internal string version
        {
            get { return _app.Version; }
        }

        internal string get_system_info()
        {
            return App.GetSystemInfo();
        }
    }
}
