/*
 * Checks FileData equality and attribute rules, and HostData's ticket across binary serialization.
 * TestTicket is a minimal serializable StorageTicket subclass used to fill the ticket bytes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Valdero.Data;
using Valdero.Data.Entity;
using Xunit;

namespace Valdero.Tests
{
    [Serializable]
    public class TestTicket : StorageTicket
    {
        public TestTicket(string app, Uri uri) : base(app, uri) { }
        /// <summary>
        /// The binary formatter calls this constructor to rebuild the ticket.
        /// </summary>
        protected TestTicket(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    public class DataTests
    {
        [Fact]
        public void FileData_EqualityAndAttributeRules()
        {
            var a = new FileData("owner", "/in/Data.TXT", FileDataType.Input);
            // Equal here despite a different folder, different letter case and an extra attribute;
            // a different owner or type makes them unequal.
            Assert.True(a.Equals(new FileData("owner", "/other/data.txt", FileDataType.Input, FileDataAttributes.Transient)));
            Assert.False(a.Equals(new FileData("other", "/in/Data.TXT", FileDataType.Input)));
            Assert.False(a.Equals(new FileData("owner", "/in/Data.TXT", FileDataType.Output)));
            a.Path = "/x/renamed.bin";
            // FileName follows a change to Path.
            Assert.Equal("renamed.bin", a.FileName);

            var f = new FileData("/a", FileDataType.Shared, FileDataAttributes.Transient | FileDataAttributes.Optional);
            Assert.False(f.IsLocal);
            // True if any of the given flags is set: Transient is set, so Local|Transient passes,
            // but Local alone fails.
            Assert.True(f.HasAttributes(FileDataAttributes.Local | FileDataAttributes.Transient));
            Assert.False(f.HasAttributes(FileDataAttributes.Local));
            // With no attributes given, a FileData counts as local.
            Assert.True(new FileData("/b", FileDataType.Input).IsLocal);   // Local by default
        }

        [Fact]
        public void HostData_SerializesAndRestoresTicket()
        {
            var deps = new List<ModuleDependency>();
            // An empty factory name is refused.
            Assert.Throws<ArgumentException>(() => new HostData("tcp://h:1/", "", null, deps));
            byte[] ticket = IOUtil.Serialize(new TestTicket("app1", new Uri("ftp://127.0.0.1/b")));
            var host = new HostData("tcp://127.0.0.1:9000/V", "Some.Factory", ticket, deps);
            var back = (HostData)IOUtil.Deserialize(IOUtil.Serialize(host));
            // Deserializing does not restore the ticket; it stays null until RestoreTicket
            // rebuilds it from the kept bytes.
            Assert.Null(back.Ticket);
            back.RestoreTicket(null);
            Assert.Equal("app1", back.Ticket.Application);
            Assert.Equal(new Uri("ftp://127.0.0.1/b"), back.Ticket.BaseUri);
        }
    }
}
