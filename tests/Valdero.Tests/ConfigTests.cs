/*
 * Checks ConfigurationBase and PropertyGroup. One test saves nested groups to a file and loads
 * them back with their values and order, then writes a change back to the loaded file. Another
 * covers the strict and lenient rules of dotted get and set, and that a clone is separate. The
 * last covers stored defaults, rejected duplicates, binary round trips and removal by dotted path.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;

namespace Valdero.Tests
{
    public class ConfigTests : TempDirTest
    {
        [Fact]
        public void SaveThenFromFile_KeepsNestedGroupsAndValues()
        {
            var conf = new ConfigurationBase();
            PropertyGroup net = conf.Add("net");
            // Stored as an int and read back with GetInt32.
            net.Add("port", 8080);
            var tcp = new PropertyGroup("tcp");
            tcp.Add("timeout", TimeSpan.FromSeconds(90));
            // The nested group is later reached from net with the dotted path tcp.timeout.
            net.Add(tcp);
            conf.Add("empty");                                  // written as an empty element
            // Add of a group returns that group, so its property can be added in the same
            // expression.
            conf.Add("log").Add("level", "debug");
            string file = Path.Combine(Dir, "sub", "conf.xml"); // dir created by Save
            conf.Save(file);

            ConfigurationBase back = ConfigurationBase.FromFile(file);
            Assert.Equal(8080, back["net"].GetInt32("port"));
            Assert.Equal(TimeSpan.FromSeconds(90), back["net"].GetTimeSpan("tcp.timeout"));
            // Groups come back in the order they were added, the empty one included.
            Assert.Equal(new[] { "net", "empty", "log" }, back.Groups.Select(g => g.Name));
            Assert.Equal("debug", back.GetProperty("log.level"));
            // The value is given as a string even though the property was an int; reread with
            // GetProperty it is the string "9090".
            back.SetProperty("net.port", "9090");
            back.Save();                                        // back to the loaded file
            Assert.Equal("9090", ConfigurationBase.FromFile(file).GetProperty("net.port"));

            // Only the inner exception's type is fixed, so any outer exception type is accepted.
            var ex = Assert.ThrowsAny<Exception>(() => ConfigurationBase.FromFile(T("none.xml")));
            Assert.IsType<FileNotFoundException>(ex.InnerException);

            // A property alone, through the XML serializer.
            var serializer = new XmlSerializer(typeof(Property));
            var text = new StringWriter();
            serializer.Serialize(text, new Property("level", "debug"));
            Assert.Equal("debug", ((Property)serializer.Deserialize(new StringReader(text.ToString()))).Value);
        }

        [Fact]
        public void GetAndSetProperty_StrictAndLenientRules()
        {
            var conf = new ConfigurationBase();
            conf.Add("g").Add("a", "1");
            // Strict mode: a missing group or a missing property throws ArgumentException on both
            // get and set.
            Assert.Throws<ArgumentException>(() => conf.GetProperty("nogroup.a"));
            Assert.Throws<ArgumentException>(() => conf.GetProperty("g.missing"));
            Assert.Null(conf.GetProperty("g.missing", false));
            Assert.Throws<ArgumentException>(() => conf.SetProperty("g.missing", "x"));
            Assert.Throws<ArgumentException>(() => conf.SetProperty("new.p", "x"));

            // With false, the group new and its property p are created instead of throwing.
            conf.SetProperty("new.p", "x", false);   // lenient: creates group and property
            conf.SetProperty("g.a", "3");
            Assert.Equal("x", conf.GetProperty("new.p"));
            Assert.Equal("3", conf.GetProperty("g.a"));

            // Setting a value on the clone leaves the original at "3", so the clone holds its own
            // properties.
            ConfigurationBase copy = conf.Clone();
            copy.SetProperty("g.a", "4");
            Assert.Equal("3", conf.GetProperty("g.a"));
        }

        [Fact]
        public void PropertyGroup_DefaultsStoredDuplicatesRejectedDottedAccess()
        {
            var g = new PropertyGroup("root");
            // The default is not only returned but stored, which is why the indexer can then set
            // retries while it throws for unknown (540).
            Assert.Equal(3, g.GetInt32("retries", 3));
            g["retries"] = "5";
            Assert.Equal(5, g.GetInt32("retries", 3));
            // A default is not applied through a dotted path whose group does not exist; the call
            // throws.
            Assert.Throws<ArgumentException>(() => g.GetBoolean("sub.flag", true));
            Assert.Throws<ArgumentException>(() => g.Add("retries", 1));
            Assert.Throws<ArgumentException>(() => g["unknown"] = "x");

            var sub = new PropertyGroup("sub");
            sub.Add("flag", "True");
            g.Add(sub);
            var back = (PropertyGroup)IOUtil.Deserialize(IOUtil.Serialize(g)); // ISerializable path
            // The nested group survives the round trip, and the string "True" is read as a
            // boolean.
            Assert.True(back.GetBoolean("sub.flag"));
            // Remove takes a dotted path to a property inside a subgroup, or a plain group name.
            g.Remove("sub.flag");
            Assert.Null(g.GetProperty("sub.flag"));
            g.Remove("sub");
            Assert.Null(g.GetGroup("sub"));
        }
    }
}
