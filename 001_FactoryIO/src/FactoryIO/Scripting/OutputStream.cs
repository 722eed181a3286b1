using System.IO;
using System.Text;

namespace FactoryIO.Scripting
{
    /// <summary>
    /// Collects what the scripting engine and .NET write to the standard output, from any thread, until the
    /// console takes it.
    /// </summary>
    public class OutputStream : TextWriter
    {
        private readonly StringBuilder _text = new StringBuilder();

        public override Encoding Encoding => Encoding.UTF8;

        public int Length
        {
            get
            {
                lock (_text)
                    return _text.Length;
            }
        }

        public override void Write(char value)
        {
            lock (_text)
                _text.Append(value);
        }

        public override void Write(string value)
        {
            lock (_text)
                _text.Append(value);
        }

        /// <summary>
        /// Returns everything written so far and empties the buffer.
        /// </summary>
        public string GetText()
        {
            lock (_text)
            {
                string text = _text.ToString();
                _text.Clear();
                return text;
            }
        }
    }
}
