using System;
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
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();

        public OutputStream()
        {
            Bytes = new ByteSink(this);
        }

        /// <summary>
        /// The same buffer as a byte stream (UTF-8), for writers that write bytes, such as the scripting engine's print.
        /// </summary>
        public Stream Bytes { get; }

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

        private void WriteBytes(byte[] buffer, int offset, int count)
        {
            char[] chars = new char[_decoder.GetCharCount(buffer, offset, count)];
            lock (_text)
            {
                _decoder.GetChars(buffer, offset, count, chars, 0);
                _text.Append(chars);
            }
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

        private sealed class ByteSink : Stream
        {
            private readonly OutputStream _owner;

            public ByteSink(OutputStream owner)
            {
                _owner = owner;
            }

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => _owner.WriteBytes(buffer, offset, count);
        }
    }
}
