// Stand-in of the Android host: the Java.* types the app touches (Java.Lang, Java.Util, Java.IO).
// Plain .NET classes; Java.Lang.Object is the base of every "Java" object.
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        public Object()
        {
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        /// <summary>
        /// Always IntPtr.Zero here, since no Java peer exists; on Android a bound object returns
        /// the JNI reference of its Java instance.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence
    {
        char CharAt(int index);
        int Length();
        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value ?? string.Empty;
        }

        public char CharAt(int index) => _value[index];

        public int Length() => _value.Length;

        public override string ToString() => _value;
    }

    public sealed class Boolean : Object
    {
        public static readonly Boolean True = new Boolean(true);
        public static readonly Boolean False = new Boolean(false);

        public Boolean(bool value)
        {
            Value = value;
        }

        public bool Value { get; }

        public static implicit operator bool(Boolean value) => value.Value;
    }

    public sealed class Integer : Object
    {
        public Integer(int value)
        {
            Value = value;
        }

        public int Value { get; }

        /// <summary>
        /// Makes a new Integer on each call. Java caches the values -128 to 127, so there two
        /// ValueOf calls with the same small value give the same instance.
        /// </summary>
        public static Integer ValueOf(int value) => new Integer(value);

        public int IntValue() => Value;

        public static implicit operator int(Integer value) => value.Value;
    }

    public class Exception : System.Exception
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid _value;

        private UUID(Guid value)
        {
            _value = value;
        }

        /// <summary>
        /// Guid.Parse also accepts braced or unhyphenated forms and throws FormatException on bad
        /// input. Java's UUID.fromString throws IllegalArgumentException instead.
        /// </summary>
        public static UUID FromString(string value) => new UUID(Guid.Parse(value));

        public override bool Equals(object obj) => obj is UUID other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();

        public override string ToString() => _value.ToString();
    }
}

namespace Java.Util.Concurrent
{
    public enum TimeUnit
    {
        Minutes
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            AbsolutePath = Path.GetFullPath(pathname);
        }

        public string AbsolutePath { get; }
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }

    public abstract class Reader : Java.Lang.Object
    {
        public abstract int Read(char[] buffer);

        public virtual void Close()
        {
        }
    }

    public abstract class Writer : Java.Lang.Object
    {
        public abstract void Write(string text);

        public virtual void Flush()
        {
        }

        public virtual void Close()
        {
        }
    }

    public class InputStreamReader : Reader
    {
        private readonly StreamReader _reader;

        public InputStreamReader(Stream stream)
        {
            _reader = new StreamReader(stream);
        }

        /// <summary>
        /// At end of stream this returns 0, as StreamReader does. Java's Reader.read returns -1
        /// there, so a loop here that waits for -1 never ends.
        /// </summary>
        public override int Read(char[] buffer) => _reader.Read(buffer, 0, buffer.Length);

        public override void Close() => _reader.Dispose();
    }

    public class BufferedReader : Reader
    {
        private readonly Reader _inner;

        public BufferedReader(Reader inner)
        {
            _inner = inner;
        }

        public override int Read(char[] buffer) => _inner.Read(buffer);

        public override void Close() => _inner.Close();
    }

    public class OutputStreamWriter : Writer
    {
        private readonly StreamWriter _writer;

        public OutputStreamWriter(Stream stream)
        {
            _writer = new StreamWriter(stream);
        }

        public override void Write(string text) => _writer.Write(text);

        public override void Flush() => _writer.Flush();

        public override void Close() => _writer.Dispose();
    }

    public class BufferedWriter : Writer
    {
        private readonly Writer _inner;

        public BufferedWriter(Writer inner)
        {
            _inner = inner;
        }

        public override void Write(string text) => _inner.Write(text);

        public override void Flush() => _inner.Flush();

        public override void Close() => _inner.Close();
    }
}
