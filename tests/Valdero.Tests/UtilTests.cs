/*
 * TempDirTest gives each test a fresh directory under the temp path and deletes it on Dispose, and
 * T builds paths inside that directory. UtilTests uses that base to test IOUtil's serialization,
 * exception wrapping and file and directory helpers, along with Util.DateDiff and ReflectionUtil's
 * instance creation and dependency filtering. UnserializableError and Widget are fixtures: the
 * first is an exception without [Serializable], and the second has a constructor that throws on
 * negative values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>Base for file tests: a fresh directory under the temp dir per test, deleted afterwards.</summary>
    public abstract class TempDirTest : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "valdero-" + Guid.NewGuid());
        protected TempDirTest() { Directory.CreateDirectory(Dir); }
        protected string T(string name) { return Path.Combine(Dir, name); }
        /// <summary>
        /// Only IOException is swallowed, so a file still held open does not fail the test, while
        /// other exceptions still propagate.
        /// </summary>
        public void Dispose() { try { Directory.Delete(Dir, true); } catch (IOException) { } }
    }

    /// <summary>
    /// This type lacks [Serializable], so GetSerializableException has to wrap it.
    /// </summary>
    public class UnserializableError : Exception
    {
        public UnserializableError(string msg, Exception inner) : base(msg, inner) { }
    }

    public class Widget
    {
        public Widget(int value) { if (value < 0) throw new ArgumentOutOfRangeException("value"); }
    }

    public class UtilTests : TempDirTest
    {
        [Fact]
        public void SerializeDeserialize_RoundTripsAndBadBytesGiveNull()
        {
            var graph = new Dictionary<string, List<int>> { { "a", new List<int> { 1, 2 } } };
            var back = (Dictionary<string, List<int>>)IOUtil.Deserialize(IOUtil.Serialize(graph));
            Assert.Equal(new[] { 1, 2 }, back["a"]);
            // A list of byte arrays deserializes element by element into an object array.
            Assert.Equal(new object[] { "x", 7 }, IOUtil.Deserialize(new List<byte[]> { IOUtil.Serialize("x"), IOUtil.Serialize(7) }));
            // Bytes that are not a serialized stream are expected to give null rather than throw.
            Assert.Null(IOUtil.Deserialize(new byte[] { 1, 2, 3, 4 }));
        }

        [Fact]
        public void DateDiff_CountsFromStartToEnd()
        {
            DateTime start = new DateTime(2026, 1, 1);
            // The end is two days after the start, so counting in days gives 2.
            Assert.Equal(2, Util.DateDiff(DateTimeInterval.Day, start, start.AddDays(2)));
        }

        [Fact]
        public void GetSerializableException_WrapsNonSerializableChain()
        {
            var plain = new InvalidOperationException("ok");
            // An exception that is already serializable comes back as the same instance,
            // unwrapped.
            Assert.Same(plain, IOUtil.GetSerializableException(plain));

            var error = new UnserializableError("outer", new UnserializableError("inner", null));
            // The wrapper keeps the message and the original type's full name. The whole chain is
            // wrapped, so the inner exception also comes back as a SerializableException.
            var back = (SerializableException)IOUtil.Deserialize(IOUtil.Serialize(IOUtil.GetSerializableException(error)));
            Assert.Equal("outer", back.Message);
            Assert.Equal(typeof(UnserializableError).FullName, back.OriginalType);
            Assert.Equal("inner", Assert.IsType<SerializableException>(back.InnerException).Message);
        }

        [Fact]
        public void FileAndDirectoryHelpers_WriteAppendReadCopyMoveRecreate()
        {
            string f = T("data.bin");
            IOUtil.WriteByteArrayToFile(f, new byte[] { 1, 2 });
            // The true flag appends, so the file holds 1, 2 and then 3.
            IOUtil.WriteByteArrayToFile(f, new byte[] { 3 }, true);
            Assert.Equal(new byte[] { 1, 2, 3 }, IOUtil.ReadByteArrayFromFile(f));
            // A missing file is expected to give an empty array, not an exception.
            Assert.Empty(IOUtil.ReadByteArrayFromFile(T("missing")));
            var big = new byte[5000];
            // The fixed seed makes the 5000 bytes the same on every run.
            new Random(1).NextBytes(big);
            Assert.Equal(big, IOUtil.Read(new MemoryStream(big)));

            string src = T("src"), copy = T("copy"), moved = T("moved");
            IOUtil.CreateDirectory(src, moved);
            File.WriteAllText(Path.Combine(src, "a.txt"), "A");
            IOUtil.CopyTo(src, copy, false);
            Assert.Equal("A", File.ReadAllText(Path.Combine(copy, "a.txt")));
            // After the move, src holds no files and moved holds a.txt.
            IOUtil.MoveTo(src, moved);
            Assert.False(IOUtil.ContainsFiles(src));
            Assert.True(IOUtil.ContainsFiles(moved));
            File.WriteAllText(T("file"), "F");    // a copy that fails on each attempt ends, and throws
            Assert.Throws<IOException>(() => IOUtil.CopyTo(moved, T("file"), true));
            IOUtil.CreateDirectory(copy, true);    // overwrite: recreated empty
            Assert.False(IOUtil.ContainsFiles(copy));
        }

        [Fact]
        public void ReflectionUtil_CreateInstanceHonoursHint_FilterDependencies()
        {
            var t = new[] { typeof(int) };
            // The constructor is chosen by the type array, here the one that takes an int.
            Assert.IsType<Widget>(ReflectionUtil.CreateInstance(typeof(Widget), t, new object[] { 1 }));
            // Without a hint, a constructor that fails surfaces as a plain Exception. With the
            // hint "negative", the test expects null for the failing value and an exception for
            // the valid one.
            Assert.Throws<Exception>(() => ReflectionUtil.CreateInstance(typeof(Widget), t, new object[] { -1 }));
            Assert.Null(ReflectionUtil.CreateInstance(typeof(Widget), t, new object[] { -1 }, "negative"));
            Assert.Throws<Exception>(() => ReflectionUtil.CreateInstance(typeof(Widget), t, new object[] { 1 }, "negative"));

            var b = new byte[] { 1 };
            var loaded = new ModuleDependency(typeof(IOUtil).Assembly.FullName, "Valdero.Util.dll", b);
            var missing = new ModuleDependency("Nowhere, Version=1.0.0.0", "N.dll", b);
            var sameFile = new ModuleDependency("Nowhere, Version=2.0.0.0", "N.dll", b);   // equal by file name
            var deps = new List<ModuleDependency> { loaded, missing, sameFile };
            // Only missing remains: loaded names an assembly already in the process, and sameFile
            // shares missing's file name.
            Assert.Same(missing, Assert.Single(ReflectionUtil.FilterDependencies(deps)));
        }
    }
}
