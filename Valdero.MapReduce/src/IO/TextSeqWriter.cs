using System;
using System.IO;
using System.Text;

namespace Valdero.MapReduce.IO
{
    /// <summary>
    /// Provides a basic class to implement the basic behavior of a
    /// line-by-line writer with a text encoding.
    /// Each line is composed as concatenation of key with value and an
    /// optional separator. Therefore the values need to be translated into
    /// a writable string using their ToString() method. Every key-value pair
    /// written into the underlying file stream is separated with the DEFAULT
    /// new line sequence.
    /// </summary>
    public class TextSeqWriter : SeqWriterBase
    {
        #region Private Field
        private StreamWriter writer = null;
        private string newLine = Environment.NewLine;
        private char separator = ' ';
        #endregion

        #region Public Semantics
        /// <summary>
        /// Gets and sets the new line that will be used.
        /// </summary>
        public string NewLine
        {
            get { return this.newLine; }
            set
            {
                if(String.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException(
                        "New line cannot be null or empty");
                }
                this.newLine = value;
            }
        }

        /// <summary>
        /// Gets and sets the separator character.
        /// </summary>
        public char Separator
        {
            get { return this.separator; }
            set { this.separator = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an instance of the writer to the file specified.
        /// </summary>
        /// <param name="file">The target file with path.</param>
        public TextSeqWriter(string file)
            : this(file, 16777216)
        {}

        /// <summary>
        /// Creates an instance of the writer to the file specified.
        /// </summary>
        /// <param name="file">The target file with path.</param>
        /// <param name="bufferSize">The buffer size in byte.</param>
        public TextSeqWriter(string file, int bufferSize)
            : base(file, bufferSize)
        {}
        #endregion

        #region Methods
        /// <summary>
        /// Appends a new key-value pair into the file stream.
        /// </summary>
        /// <param name="key">The key object.</param>
        /// <param name="value">The value object.</param>
        public override void Append(object key, object value)
        {
            // The key is converted before the null check below, so a null key fails here with the
            // runtime's NullReferenceException and the explicit throw is never reached.
            String keyString = key.ToString();
            // A null value becomes a null string, and the writer then writes nothing for it, so
            // the line keeps the key and the separator only.
            String valString = (value != null)? value.ToString() : null;

            if (key != null)
            {
                this.DoAppend(keyString, valString);
            }
            else
            {
                throw new NullReferenceException("Key is null!");
            }
        }

        /// <summary>
        /// Passes the whole of each array, so neither key nor value may be null.
        /// </summary>
        public override void AppendRaw(byte[] key, byte[] value)
        {
            this.AppendRaw(key, 0, key.Length, value, 0, value.Length);
        }

        public override void AppendRaw(
            byte[] key, int keyPos, int keyLen, byte[] value,
            int valuePos, int valueLen)
        {
            // The bytes are decoded as UTF-8, whatever encoding produced them.
            String keyString =
                Encoding.UTF8.GetString(key, keyPos, keyLen);
            String valString =
                Encoding.UTF8.GetString(value, valuePos, valueLen);

            this.DoAppend(keyString, valString);
        }

        /// <summary>
        /// The StreamWriter is flushed and closed before the base close, so its buffered text
        /// reaches the underlying stream first.
        /// </summary>
        public override void Close()
        {
            if (this.writer != null)
            {
                this.writer.Flush();
                this.writer.Close();
            }

            base.Close();
        }
        #endregion

        #region Protected Methods
        protected override void Initialize(int bufferSize)
        {
            base.Initialize(bufferSize);
            // The StreamWriter wraps the buffer created by the base initialization, so that call
            // has to come first.
            this.writer = new StreamWriter(this.buffer);
        }
        #endregion

        #region Private Helper
        /// <summary>
        /// Each line is key, separator, value and new line, for example "word 3" followed by the
        /// new line sequence when the separator is a space.
        /// </summary>
        private void DoAppend(string keyString, string valString)
        {
            this.writer.Write(keyString);
            this.writer.Write(this.separator);
            this.writer.Write(valString);
            this.writer.Write(this.newLine);
        }
        #endregion
    }
}
