using UnityEngine;

namespace FactoryIO.Scripting
{
    /// <summary>
    /// The script console's "console": the window's opacity and its place and size, the two settings config.cfg
    /// keeps.
    /// </summary>
    public class ConsoleProxy
    {
        private readonly Console _console;

        internal ConsoleProxy(Console console)
        {
            _console = console;
        }

        public float opacity
        {
            get { return _console.Opacity; }
            set { _console.Opacity = value; }
        }

        public void set_window(float x, float y, float width, float height)
        {
            _console.WindowRect = new Rect(x, y, width, height);
        }
    }
}
