/*
 * Checks the reflection-based XML serializer. It covers what XML is written for plain properties,
 * collections, subclasses and attribute-marked members, and whether every reading entry point
 * returns equal objects: XDocument, string, TextReader, file, and reading by root class name.
 * Everything has one property per kind of value, so a single round trip covers each built-in
 * handler. Marked shows attributes that rename, move, skip or force members, and Custom forces the
 * named custom handlers. Parallel test runs are switched off for the assembly; tests here change
 * CurrentCulture and register remaps and search assemblies through static methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using Com.SellaTo.Utils.AutoSerializer;
using Com.SellaTo.Utils.AutoSerializer.Xml;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Custom;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ComSellaTo.Tests.Utils
{
    public enum Shade { Light, Dark }

    public class Animal
    {
        public string Name { get; set; }
    }

    public class Dog : Animal
    {
        public int Legs { get; set; }
    }

    /// <summary>
    /// Pet holds a Dog behind an Animal property and Boxed holds an int array behind object.
    /// Reading these back needs the runtime type, which is what the className hint carries. Nothing
    /// is always left null.
    /// </summary>
    public class Everything
    {
        public string Text { get; set; }
        public int Number { get; set; }
        public double Ratio { get; set; }
        public bool Flag { get; set; }
        public Shade Shade { get; set; }
        public DateTime When { get; set; }
        public TimeSpan Span { get; set; }
        public Guid Id { get; set; }
        public int? Maybe { get; set; }
        public int? Nothing { get; set; }
        public byte[] Bytes { get; set; }
        public string[] Words { get; set; }
        public List<int> Numbers { get; set; }
        public Queue<string> Waiting { get; set; }
        public Stack<string> Piled { get; set; }
        public Dictionary<string, int> Counts { get; set; }
        public KeyValuePair<string, double> Pair { get; set; }
        public Color Tint { get; set; }
        public FileInfo File { get; set; }
        public Animal Pet { get; set; }
        public object Boxed { get; set; }
    }

    public class Marked
    {
        /// <summary>
        /// Written as an attribute named code on the root element.
        /// </summary>
        [AutoSerializeAsXmlAttribute("code")]
        public string Code { get; set; }

        /// <summary>
        /// Written as an element named Label instead of Title, and read back from it.
        /// </summary>
        [AutoSerializeAsXmlElement("Label")]
        public string Title { get; set; }

        /// <summary>
        /// The value goes into a val attribute of the Size element, not into its text.
        /// </summary>
        [AutoSerializeAsXmlChildElementAttribute]
        public int Size { get; set; }

        /// <summary>
        /// Never written, and null after reading.
        /// </summary>
        [AutoSerializeIgnore]
        public string Secret { get; set; }

        /// <summary>
        /// Omitted while null and written once it has a value.
        /// </summary>
        [AutoSerializeIgnoreNull]
        public string Optional { get; set; }

        /// <summary>
        /// The forced date handler writes only the date, in year-month-day order, and drops the
        /// time.
        /// </summary>
        [AutoSerializeForceHandler(typeof(DateSerializerHandler))]
        public DateTime Day { get; set; }

        [AutoSerializeAsXmlElement("Due")]
        [AutoSerializeForceHandler(typeof(DateSerializerHandler))]
        public DateTime Deadline { get; set; }

        /// <summary>
        /// The rename and the child-attribute placement combine, and Amount still round trips as 9.
        /// </summary>
        [AutoSerializeAsXmlElement("Count")]
        [AutoSerializeAsXmlChildElementAttribute]
        public int Amount { get; set; }

        /// <summary>
        /// Getter-only, but written as element Computed because of ForceInclude.
        /// </summary>
        [AutoSerializeForceInclude]
        public string Computed { get { return "c"; } }

        /// <summary>
        /// Getter-only with no marking, so it is not written.
        /// </summary>
        public string ReadOnly { get { return "r"; } }
    }

    public class Custom
    {
        [AutoSerializeForceHandler(typeof(UniversalSortableDateTimePatternSerializerHandler))]
        public DateTime Stamp { get; set; }

        [AutoSerializeForceHandler(typeof(EnumListSerializerHandler))]
        public List<Shade> Shades { get; set; }

        [AutoSerializeForceHandler(typeof(GenericDictionaryStringStringSerializerHandler))]
        public Dictionary<string, string> Names { get; set; }

        [AutoSerializeForceHandler(typeof(GenericDictionaryStringAnyObjectSerializerHandler))]
        public Dictionary<string, object> Bag { get; set; }
    }

    public class AutoXmlSerializerTests
    {
        /// <summary>
        /// Every property except Nothing is filled. Id is new on each call, so a round trip
        /// compares against the same instance it serialized. The text holds &lt; and &amp;, so
        /// escaping is exercised.
        /// </summary>
        static Everything Sample()
        {
            var e = new Everything
            {
                Text = "a < b & c",
                Number = -42,
                Ratio = 2.5,
                Flag = true,
                Shade = Shade.Dark,
                When = new DateTime(2011, 5, 6, 7, 8, 9, 123),
                Span = TimeSpan.FromMinutes(90.5),
                Id = Guid.NewGuid(),
                Maybe = 7,
                Bytes = new byte[] { 0, 1, 2, 255 },
                Words = new[] { "x", "y" },
                Numbers = new List<int> { 3, 1, 2 },
                Waiting = new Queue<string>(new[] { "first", "second" }),
                Piled = new Stack<string>(new[] { "bottom", "top" }),
                Counts = new Dictionary<string, int> { { "one", 1 }, { "two", 2 } },
                Pair = new KeyValuePair<string, double>("pi", 3.14),
                Tint = new Color { A = 255, R = 10, G = 20, B = 30 },
                File = new FileInfo("/tmp/some/file.txt"),
                Pet = new Dog { Name = "Rex", Legs = 3 },
                Boxed = new[] { 4, 5 },
            };
            return e;
        }

        /// <summary>
        /// Compares member by member. FileInfo is compared by FullName, Pet by its runtime type and
        /// fields, and Boxed as a sequence.
        /// </summary>
        static void AssertSame(Everything e, Everything r)
        {
            Assert.Equal(e.Text, r.Text);
            Assert.Equal(e.Number, r.Number);
            Assert.Equal(e.Ratio, r.Ratio);
            Assert.Equal(e.Flag, r.Flag);
            Assert.Equal(e.Shade, r.Shade);
            Assert.Equal(e.When, r.When);
            Assert.Equal(e.Span, r.Span);
            Assert.Equal(e.Id, r.Id);
            Assert.Equal(e.Maybe, r.Maybe);
            Assert.Null(r.Nothing);
            Assert.Equal(e.Bytes, r.Bytes);
            Assert.Equal(e.Words, r.Words);
            Assert.Equal(e.Numbers, r.Numbers);
            Assert.Equal(e.Waiting, r.Waiting);
            // Stack enumerates top first, so equality also checks that the stack order is
            // restored.
            Assert.Equal(e.Piled, r.Piled);
            Assert.Equal(e.Counts, r.Counts);
            Assert.Equal(e.Pair, r.Pair);
            Assert.Equal(e.Tint, r.Tint);
            Assert.Equal(e.File.FullName, r.File.FullName);
            var dog = Assert.IsType<Dog>(r.Pet);
            Assert.Equal("Rex", dog.Name);
            Assert.Equal(3, dog.Legs);
            Assert.Equal(e.Boxed, r.Boxed);
        }

        [Fact]
        public void Serialize_WritesPropertiesAsChildElements()
        {
            XDocument xd = AutoXmlSerializer.Serialize(Sample());

            Assert.Equal("Everything", xd.Root.Name.LocalName);
            Assert.Equal("a < b & c", xd.Root.Element("Text").Value);
            Assert.Equal("-42", xd.Root.Element("Number").Value);
            // DateTime is written as a ticks attribute, which keeps the 123 ms exactly.
            Assert.Equal(new DateTime(2011, 5, 6, 7, 8, 9, 123).Ticks.ToString(), xd.Root.Element("When").Attribute("ticks").Value);
            // A byte array is written as Base64 text.
            Assert.Equal(Convert.ToBase64String(new byte[] { 0, 1, 2, 255 }), xd.Root.Element("Bytes").Value);
            // Each list item is its own child element: three for [3, 1, 2].
            Assert.Equal(3, xd.Root.Element("Numbers").Elements().Count());
            // Minimal mode marks only the value whose runtime type differs from the property's.
            Assert.Contains("Dog", xd.Root.Element("Pet").Attribute("className").Value);
            Assert.Null(xd.Root.Element("Text").Attribute("className"));
            // The int array behind object is written as one child element per item.
            Assert.Equal(new[] { "4", "5" }, xd.Root.Element("Boxed").Elements().Select(x => x.Value));
            // Nothing to write gives an empty document.
            Assert.Null(AutoXmlSerializer.Serialize(null).Root);
        }

        [Fact]
        public void Deserialize_RoundTripsEveryHandlerFromEachSource()
        {
            Everything e = Sample();
            XDocument xd = AutoXmlSerializer.Serialize(e);
            string xml = xd.ToString();

            AssertSame(e, AutoXmlSerializer.Deserialize<Everything>(xd));
            AssertSame(e, AutoXmlSerializer.DeserializeStreaming<Everything>(xml));
            AssertSame(e, AutoXmlSerializer.DeserializeStreaming<Everything>(new StringReader(xml)));

            // A temp file covers the file reader. finally deletes it even when an assertion fails.
            string path = Path.GetTempFileName();
            try
            {
                xd.Save(path);
                AssertSame(e, AutoXmlSerializer.DeserializeFileStreaming<Everything>(path));
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void Deserialize_ByRootClassName()
        {
            Everything e = Sample();
            // Verbose puts className on the root, which the untyped DeserializeStreaming needs to
            // pick a type.
            string xml = AutoXmlSerializer.Serialize(e, SerializationOptions.Verbose).ToString();

            AssertSame(e, (Everything)AutoXmlSerializer.DeserializeStreaming(xml));
            // Without a className on the root there is nothing to go by.
            string clean = AutoXmlSerializer.Serialize(e, SerializationOptions.Clean).ToString();
            // Assert.Throws matches the exact type, so an ArgumentNullException is expected here.
            Assert.Throws<ArgumentNullException>(() => AutoXmlSerializer.DeserializeStreaming(clean));
        }

        [Fact]
        public void SerializationModes_DecideTheHints()
        {
            var dog = new Dog { Name = "Rex", Legs = 4 };
            XElement verbose = AutoXmlSerializer.Serialize(dog, SerializationOptions.Verbose).Root;
            XElement minimal = AutoXmlSerializer.Serialize(dog, SerializationOptions.Default).Root;
            XElement none = AutoXmlSerializer.Serialize(new Everything { Pet = dog }, SerializationOptions.Clean).Root;

            // Verbose adds className and handler to the root and to every member element, down to
            // Name.
            Assert.NotNull(verbose.Attribute("className"));
            Assert.NotNull(verbose.Attribute("handler"));
            Assert.NotNull(verbose.Element("Name").Attribute("className"));
            // Default names the root's class but adds no handler and no hints on members.
            Assert.NotNull(minimal.Attribute("className"));
            Assert.Null(minimal.Attribute("handler"));
            Assert.Null(minimal.Element("Name").Attribute("className"));
            // Clean writes neither attribute on any element.
            Assert.DoesNotContain(none.DescendantsAndSelf().SelectMany(x => x.Attributes()), a => a.Name == "className" || a.Name == "handler");
            // With no hint the subclass comes back as the property's type.
            Assert.IsType<Animal>(AutoXmlSerializer.DeserializeStreaming<Everything>(none.ToString()).Pet);
        }

        [Fact]
        public void Attributes_ShapeTheXml()
        {
            var m = new Marked { Code = "K1", Title = "T", Size = 5, Secret = "s", Day = new DateTime(2012, 3, 4, 5, 6, 7), Deadline = new DateTime(2013, 1, 2), Amount = 9 };
            // The culture is restored in finally so later tests keep their own.
            CultureInfo culture = CultureInfo.CurrentCulture;
            XElement root;
            try
            {
                // A phone set to a region with another calendar writes the same date.
                CultureInfo.CurrentCulture = new CultureInfo("th-TH");
                root = AutoXmlSerializer.Serialize(m).Root;
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal("K1", root.Attribute("code").Value);
            Assert.Equal("T", root.Element("Label").Value);
            Assert.Equal("5", root.Element("Size").Attribute("val").Value);
            Assert.Null(root.Element("Secret"));
            Assert.Null(root.Element("Optional"));
            // The forced handler writes the date alone, so 05:06:07 is dropped and Day reads back
            // as midnight.
            Assert.Equal("2012-03-04", root.Element("Day").Value);
            Assert.Equal("c", root.Element("Computed").Value);
            Assert.Null(root.Element("ReadOnly"));

            Marked r = AutoXmlSerializer.DeserializeStreaming<Marked>(root.ToString());
            Assert.Equal("K1", r.Code);
            Assert.Equal("T", r.Title);
            Assert.Equal(5, r.Size);
            Assert.Null(r.Secret);
            Assert.Equal(new DateTime(2012, 3, 4), r.Day);
            // A renamed element keeps its forced handler and its child element attribute.
            Assert.Equal("2013-01-02", root.Element("Due").Value);
            Assert.Equal(new DateTime(2013, 1, 2), r.Deadline);
            Assert.Equal(9, r.Amount);

            m.Optional = "here";
            // With a value, the IgnoreNull member is written.
            Assert.Equal("here", AutoXmlSerializer.Serialize(m).Root.Element("Optional").Value);
        }

        [Fact]
        public void ForcedHandlers_RoundTrip()
        {
            var c = new Custom
            {
                Stamp = new DateTime(2010, 1, 2, 3, 4, 5),
                Shades = new List<Shade> { Shade.Dark, Shade.Light },
                Names = new Dictionary<string, string> { { "a", "x" }, { "b", "y" } },
                Bag = new Dictionary<string, object> { { "n", 5 }, { "s", "str" } },
            };
            string xml = AutoXmlSerializer.Serialize(c).ToString();
            Custom r = AutoXmlSerializer.DeserializeStreaming<Custom>(xml);

            Assert.Equal(c.Stamp, r.Stamp);
            Assert.Equal(c.Shades, r.Shades);
            Assert.Equal(c.Names, r.Names);
            Assert.Equal(c.Bag, r.Bag);

            c.Shades.Clear();
            // An empty list round trips as an empty list, not null; Assert.Empty would fail on
            // null.
            Assert.Empty(AutoXmlSerializer.DeserializeStreaming<Custom>(AutoXmlSerializer.Serialize(c).ToString()).Shades);
        }

        [Fact]
        public void DeserializationOptions_ThrowOrGiveNull()
        {
            string wrong = "<Animal className=\"System.Text.StringBuilder\"><Name>x</Name></Animal>";
            // className names a type that is not an Animal. Default options give null.
            Assert.Null(AutoXmlSerializer.DeserializeStreaming<Animal>(wrong));
            // Debug options turn the same mismatch into an AutoSerializerException.
            Assert.Throws<AutoSerializerException>(() => AutoXmlSerializer.DeserializeStreaming(typeof(Animal), wrong, DeserializationOptions.Debug));

            string missing = "<Animal className=\"No.Such.Type\"><Name>x</Name></Animal>";
            // An unknown type name in an untyped read throws a plain Exception.
            Assert.Throws<Exception>(() => AutoXmlSerializer.DeserializeStreaming(missing));

            // A fault inside one property is swallowed only where unexpected exceptions may be.
            string bad = "<Everything><Text>t</Text><Pet className=\"No.Such.Type\"><Name>x</Name></Pet></Everything>";
            Assert.Throws<Exception>(() => AutoXmlSerializer.DeserializeStreaming<Everything>(bad));
            var lenient = new DeserializationOptions(false, false, false, false);
            // With all four flags false, the broken Pet is dropped to null while Text is still
            // read as "t".
            Everything r = AutoXmlSerializer.DeserializeStreaming<Everything>(bad, lenient);
            Assert.Equal("t", r.Text);
            Assert.Null(r.Pet);
        }

        [Fact]
        public void RemapClassname_ReadsOldNames()
        {
            string xml = "<Dog className=\"Old.Names.Hound\"><Name>Rex</Name><Legs>4</Legs></Dog>";
            // The old className is remapped to Dog's assembly-qualified name, so it resolves to
            // Dog and the child values are read into it.
            AutoXmlSerializer.RemapClassname("Old.Names.Hound", typeof(Dog).AssemblyQualifiedName);

            var dog = Assert.IsType<Dog>(AutoXmlSerializer.DeserializeStreaming(xml));
            Assert.Equal(4, dog.Legs);
        }

        [Fact]
        public void HandlersAndTypeLookup()
        {
            Assert.IsType<DateSerializerHandler>(AutoXmlSerializer.GetSerializerHandler(typeof(DateSerializerHandler)));
            // Lookup by type and lookup by assembly-qualified name return the same handler
            // instance.
            Assert.Same(AutoXmlSerializer.GetSerializerHandler(typeof(DateSerializerHandler)),
                AutoXmlSerializer.GetSerializerHandler(typeof(DateSerializerHandler).AssemblyQualifiedName));
            // A handler that is not the default for its type does not take it over.
            Assert.IsNotType<DateSerializerHandler>(AutoXmlSerializer.GetBestSerializerHandler(typeof(DateTime)));
            // A type that is not a handler gives null.
            Assert.Null(AutoXmlSerializer.GetSerializerHandler(typeof(Dog).AssemblyQualifiedName));
            // Empty text is null for a nullable date.
            Assert.Null(AutoXmlSerializer.GetSerializerHandler(typeof(DateSerializerHandler)).Deserialize(typeof(DateTime?), "", DeserializationOptions.Default));

            // The nullable handler writes the value it holds.
            var xd = new XDocument();
            using (XmlWriter xw = xd.CreateWriter())
            {
                // Writes element V for an int? holding 5. The element becomes the document root,
                // and its text is the held value.
                AutoXmlSerializer.GetBestSerializerHandler(typeof(int?)).Serialize(xw, "V", null, typeof(int?), (int?)5, SerializationOptions.Default);
            }
            Assert.Equal("5", xd.Root.Value);

            // After Dog's assembly is added, Dog resolves from its FullName as well as from its
            // assembly-qualified name.
            AutoXmlSerializer.AddSearchAssembly(typeof(Dog).Assembly);
            Assert.Equal(typeof(Dog), AutoXmlSerializer.GetTypeFromClassnameAuto(typeof(Dog).FullName));
            Assert.Equal(typeof(Dog), AutoXmlSerializer.GetTypeFromClassnameAuto(typeof(Dog).AssemblyQualifiedName));
            // Dog is not a handler, so registering it as one throws AutoSerializerException.
            Assert.Throws<AutoSerializerException>(() => AutoXmlSerializer.AddSerializerHandler(typeof(Dog)));
        }
    }
}
