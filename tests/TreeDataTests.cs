/*
 * Exercises a text tree format: parsing from a string or a file path, writing its text back,
 * reformatting, lookup and creation by slash-separated paths, and reading typed data through the
 * default serializer. Most tests build a TreeFile with the parse helper, then compare the text it
 * writes back or the values found at paths. Exact round-trip checks rely on GetDefiningText
 * reproducing parsed input unchanged until Format is called.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Halfling.Geometry.Dim2;
using Halfling.Serialization;
using Halfling.TreeData;
using Xunit;

public class TreeDataTests
{
	[AutoSerializable]
	public struct PartData
	{
		[Serial] public int Column;
		[Serial] public int Row;
		[Serial] public int Rotation;
		[Serial] public string PrefabName;
	}

	[AutoSerializable]
	public struct PersonData
	{
		[Serial] public int PartColumn;
		[Serial] public int PartRow;
	}

	/// <summary>
	/// Encoding.ASCII turns any non-ASCII character into '?' before parsing, so test inputs stay
	/// within ASCII.
	/// </summary>
	private static TreeFile parse(string text)
	{
		return new TreeFile(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(text))));
	}

	private static List<PartData> parts()
	{
		// The second PrefabName holds quotes, a semicolon and a space, so the equality checks only
		// pass if writing the tree preserves such text.
		return new List<PartData> {
			new PartData { Column = 0, Row = -1, Rotation = 90, PrefabName = "Cockpit" },
			new PartData { Column = 1, Row = 2, Rotation = 0, PrefabName = "Beam \"Turret\"; 2" },
		};
	}

	[Fact]
	public void ShipFileSavedFormattedAndReadBack()
	{
		TreeFile file = new TreeFile();
		Serializer.Default.TreeSerialize(file, "Parts", parts());
		Serializer.Default.TreeSerialize(file, "People", new List<PersonData> { new PersonData { PartColumn = 1, PartRow = 2 } });
		// Reparses the unformatted text, so this check runs before Format changes the layout.
		Assert.Equal(parts(), Serializer.Default.TreeDeserialize<List<PartData>>(parse(file.GetDefiningText()), "Parts"));
		file.Format(Formatters.Normal);
		string path = System.IO.Path.GetTempFileName();
		file.SaveAs(path);

		TreeFile read = new TreeFile(path);
		Assert.Equal(File.ReadAllText(path), read.GetDefiningText());
		// Normal formatting puts the name on its own line, nests with tabs and ends each field
		// with a semicolon.
		Assert.StartsWith("Parts\n(\n\t{\n\t\tColumn = 0;\n\t\tRow = -1;", File.ReadAllText(path));
		Assert.Equal(parts(), Serializer.Default.TreeDeserialize<List<PartData>>(read, "Parts"));
		Assert.Equal(new List<PersonData> { new PersonData { PartColumn = 1, PartRow = 2 } }, Serializer.Default.TreeDeserialize<List<PersonData>>(read, "People"));
		File.Delete(path);
	}

	[Fact]
	public void FileWithoutPeopleStillReads()
	{
		// An unquoted single word such as Hull reads back as a plain string, and list items are
		// addressed by index in paths.
		TreeFile file = parse("Parts = ( { Column = 1; Row = 2; Rotation = 0; PrefabName = Hull; } )");
		Assert.False(file.ValidatePath("People"));
		Assert.True(file.ValidatePath("Parts/0/Row"));
		Assert.Equal("Hull", Serializer.Default.TreeDeserialize<List<PartData>>(file, "Parts")[0].PrefabName);
	}

	[Fact]
	public void OddSpacingIsWrittenBackUnchanged()
	{
		// Mixes uneven spacing, both LF and CRLF line endings, an empty group, a '?' item, a
		// nested list and two references, one of them relative.
		string text = "  A={ B =1 ;C;  D :E , F{}}\nL=( 1 ,\"x y\" ,? , (a,b) ,{Z=2}, &../A/B )\r\n\tR = & A/B;";
		TreeFile file = parse(text);
		Assert.Equal(text, file.GetDefiningText());
		StringWriter writer = new StringWriter();
		file.WriteTo(writer);
		Assert.Equal(text, writer.ToString());
		// L/5 is the reference &../A/B; resolved from L, ".." climbs to the top level, so
		// FindFinalTarget reaches A/B, whose value is 1.
		Assert.Equal("1", ((Field)((Reference)file.FindAtPath("L/5")).FindFinalTarget()).Value);
	}

	[Fact]
	public void NoneFormatterPutsItOnOneLineThatReadsBack()
	{
		TreeFile file = parse("A = {\n\tB = 1;\n\tC;\n}\nL = (\n\t1,\n\t2,\n\t?\n)\n");
		file.Format(Formatters.None);
		string text = file.GetDefiningText();
		Assert.DoesNotContain("\n", text);
		TreeFile read = parse(text);
		Assert.Equal(text, read.GetDefiningText());
		Assert.Equal("2", ((Field)read.FindAtPath("L/1")).Value);
		Assert.True(read.ValidatePath("A/C"));
	}

	[Fact]
	public void PathsFindMakeAndMiss()
	{
		TreeFile file = parse("A { B { C = 3; } L = ( x, { D = 4; } ) }");
		Assert.Equal("4", ((Field)file.FindAtPath("A/L/1/D")).Value);
		// "." stays in place and ".." climbs from L back to A, so this path resolves to A/B/C.
		Assert.Equal("3", ((Field)file.FindAtPath("./A/L/../B/C")).Value);
		Assert.Equal("A/L/1/D", file.FindAtPath("A/L/1/D").FullPath);

		// Creates the missing E and F under the existing B, leaving C and its value untouched.
		INode made = file.MakeAtPath("A/B/E/F");
		Assert.Equal("A/B/E/F", made.FullPath);
		Assert.Same(made, file.FindAtPath("A/B/E/F"));
		Assert.Equal("3", ((Field)file.FindAtPath("A/B/C")).Value);

		INode missing;
		// A miss gives false with a null node here, while FindAtPath throws ArgumentException;
		// index 2 is past the end of the two-item list.
		Assert.False(file.TryFindAtPath("A/B/X", out missing));
		Assert.Null(missing);
		Assert.False(file.ValidatePath("A/L/2"));
		Assert.Throws<System.ArgumentException>(() => file.FindAtPath("A/B/X"));
	}

	[Fact]
	public void IntRectReadsFromGroupListAndLocationWithSize()
	{
		// The same rectangle is given three ways: named fields in any order, a positional list of
		// four numbers, and Location and Size groups of Column and Row.
		TreeFile file = parse("G = { Y = 2; X = 1; Height = 4; Width = 3; } L = (1, 2, 3, 4) "
			+ "S = { Location = { Column = 1; Row = 2; } Size = { Column = 3; Row = 4; } }");
		Assert.Equal(new IntRect(1, 2, 3, 4), Serializer.Default.TreeDeserialize<IntRect>(file, "G"));
		Assert.Equal(new IntRect(1, 2, 3, 4), Serializer.Default.TreeDeserialize<IntRect>(file, "L"));
		Assert.Equal(new IntRect(1, 2, 3, 4), Serializer.Default.TreeDeserialize<IntRect>(file, "S"));

		var doc = new XmlDocument();
		XmlNode rect = doc.AppendChild(doc.CreateElement("rect"));
		Serializer.Default.XmlSerialize(rect, "Location", new ColRow(1, 2));
		Serializer.Default.XmlSerialize(rect, "Size", new ColRow(3, 4));
		// The XML reader accepts the Location and Size children as well.
		Assert.Equal(new IntRect(1, 2, 3, 4), Serializer.Default.XmlDeserialize<IntRect>(rect));
	}
}
