/*
 * Exercises the Halfling library through its public calls. The facts cover the serializer's
 * binary, XML and tree round trips, the A* pathfinder and its flood-grid wrapper, the weighted
 * roulette wheel, the multi-dictionary, integer rectangles, the bool range table, path joining and
 * string quoting. The shared fixtures Parts and Grid feed the serializer tests, so a round trip
 * passes when the values read back are equal to the ones written. Graph and Strip are small node
 * providers that give the pathfinder graphs with known answers. The culture test swaps the current
 * culture and restores it in a finally block, so later tests on the thread see the old one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry.Dim2;
using Halfling.Pathfinding;
using Halfling.Serialization;
using Halfling.TreeData;
using Xunit;

/// <summary>
/// The library through its public calls: serializer round trips, pathfinding and the
/// helpers.
/// </summary>
// RouletteWheel draws from the engine's one Random, which the engine tests use too.
[Collection("engine")]
public class HalflingTests
{
	public enum Kind { Hull, Gun, Engine }

	/// <summary>
	/// Byte-backed flags; Left | Top (value 5) has no named member, so the culture test checks that
	/// a combined value survives both text formats.
	/// </summary>
	[Flags]
	public enum Sides : byte { None = 0, Left = 1, Right = 2, Top = 4 }

	/// <summary>
	/// Assert.Equal on this struct uses value equality over its three fields, so a round trip must
	/// restore Id, Name and Kind alike.
	/// </summary>
	[AutoSerializable]
	public struct Part
	{
		[Serial] public int Id;
		[Serial] public string Name;
		[Serial] public Kind Kind;
	}

	/// <summary>
	/// An undirected graph given as edges with lengths; the estimate is 0, so A* is exact.
	/// </summary>
	class Graph : INodeProvider<string>
	{
		/// <summary>
		/// Node to (neighbour to edge length); Edge writes both directions, which makes the graph
		/// undirected.
		/// </summary>
		readonly Dictionary<string, Dictionary<string, double>> _edges = new Dictionary<string, Dictionary<string, double>>();

		/// <summary>
		/// Returns this so edges chain; giving the same pair again overwrites its length.
		/// </summary>
		public Graph Edge(string a, string b, double length)
		{
			Side(a)[b] = length;
			Side(b)[a] = length;
			return this;
		}

		/// <summary>
		/// Adds an empty neighbour map the first time a node is seen, so asking for an unknown
		/// node's neighbours yields nothing instead of throwing.
		/// </summary>
		Dictionary<string, double> Side(string node)
		{
			if (!_edges.ContainsKey(node)) { _edges[node] = new Dictionary<string, double>(); }
			return _edges[node];
		}

		public IEnumerable<string> GetAdjacentNodes(string node) { return Side(node).Keys; }
		/// <summary>
		/// Both lookups throw KeyNotFoundException for a pair that no Edge call linked.
		/// </summary>
		public double GetDistanceBetween(string node1, string node2) { return _edges[node1][node2]; }
		public double EstimateDistanceBetween(string node1, string node2) { return 0.0; }
	}

	/// <summary>
	/// Cells of a width-by-1 strip, each step of length 1.
	/// </summary>
	class Strip : INodeProvider<ColRow>
	{
		/// <summary>
		/// Valid columns run from 0 to Width - 1; the row is always 0.
		/// </summary>
		public int Width;

		/// <summary>
		/// Yields the left and right neighbours, leaving out any that would fall off either end.
		/// </summary>
		public IEnumerable<ColRow> GetAdjacentNodes(ColRow cr)
		{
			if (cr.Column > 0) { yield return new ColRow(cr.Column - 1, 0); }
			if (cr.Column < Width - 1) { yield return new ColRow(cr.Column + 1, 0); }
		}

		public double GetDistanceBetween(ColRow a, ColRow b) { return 1.0; }
		/// <summary>
		/// On a strip the column gap is exactly the remaining step count, so the estimate never
		/// overestimates.
		/// </summary>
		public double EstimateDistanceBetween(ColRow a, ColRow b) { return Math.Abs(a.Column - b.Column); }
	}

	/// <summary>
	/// The first name contains quote characters, so the text formats must escape them.
	/// </summary>
	static readonly List<Part> Parts = new List<Part>
	{
		new Part { Id = 1, Name = "hull \"A\"", Kind = Kind.Hull },
		new Part { Id = 2, Name = "gun", Kind = Kind.Gun },
	};

	/// <summary>
	/// Two rows of three; the shape as well as the values must come back.
	/// </summary>
	static readonly int[,] Grid = { { 1, 2, 3 }, { 4, 5, 6 } };

	[Fact]
	public void BinaryRoundTripKeepsStructListEnumAndGrid()
	{
		// Three values are written back to back into one stream and read back in the same order
		// with the same types, so each read must consume exactly its own bytes.
		var stream = new MemoryStream();
		var writer = new BinaryWriter(stream);
		Serializer.Default.BinarySerialize(writer, Parts);
		Serializer.Default.BinarySerialize(writer, Kind.Engine);
		Serializer.Default.BinarySerialize(writer, Grid);

		// Without the rewind the reader would start at the end of the written data.
		stream.Position = 0;
		var reader = new BinaryReader(stream);
		Assert.Equal(Parts, (List<Part>)Serializer.Default.BinaryDeserialize(reader, typeof(List<Part>)));
		Assert.Equal(Kind.Engine, Serializer.Default.BinaryDeserialize(reader, typeof(Kind)));
		Assert.Equal(Grid, (int[,])Serializer.Default.BinaryDeserialize(reader, typeof(int[,])));
	}

	[Fact]
	public void XmlRoundTripKeepsStructListEnumAndGrid()
	{
		// Each value gets its own child element under one root.
		var doc = new XmlDocument();
		XmlNode root = doc.AppendChild(doc.CreateElement("root"));
		XmlNode parts = root.AppendChild(doc.CreateElement("parts"));
		XmlNode kind = root.AppendChild(doc.CreateElement("kind"));
		XmlNode grid = root.AppendChild(doc.CreateElement("grid"));
		Serializer.Default.XmlSerialize(parts, Parts);
		Serializer.Default.XmlSerialize(kind, Kind.Gun);
		Serializer.Default.XmlSerialize(grid, Grid);

		// Reparsing the printed text makes the round trip go through real XML text rather than the
		// in-memory nodes.
		var reread = new XmlDocument();
		reread.LoadXml(doc.OuterXml);
		XmlNode r = reread.DocumentElement;
		Assert.Equal(Parts, (List<Part>)Serializer.Default.XmlDeserialize(r["parts"], typeof(List<Part>)));
		Assert.Equal(Kind.Gun, Serializer.Default.XmlDeserialize(r["kind"], typeof(Kind)));
		Assert.Equal(Grid, (int[,])Serializer.Default.XmlDeserialize(r["grid"], typeof(int[,])));
	}

	[Fact]
	public void NumbersAndByteFlagsReadBackUnderAnyCulture()
	{
		// A clone of the invariant culture with a Unicode minus sign and a comma decimal
		// separator, so any culture-sensitive formatting or parsing shows up as a value that fails
		// to read back.
		var culture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
		culture.NumberFormat.NegativeSign = "\u2212";
		culture.NumberFormat.NumberDecimalSeparator = ",";
		// Saved so the finally block can put it back; otherwise the change would leak into later
		// tests on the same thread.
		var old = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = culture;
		try
		{
			// Assert.Equal compares boxed objects, so the type read back must match exactly: a
			// boxed short -2 is not equal to a boxed int -2.
			var values = new object[] { (sbyte)-1, (short)-2, -3, -4L, -1.5m, Sides.Left | Sides.Top };
			var doc = new XmlDocument();
			XmlNode root = doc.AppendChild(doc.CreateElement("root"));
			var file = new TreeFile();
			for (int i = 0; i < values.Length; i++)
			{
				// Every value is written under the same key, v0 to v5, both as an XML element and
				// into the tree file.
				Serializer.Default.XmlSerialize(root.AppendChild(doc.CreateElement("v" + i)), values[i]);
				Serializer.Default.TreeSerialize(file, "v" + i, values[i]);
			}
			for (int i = 0; i < values.Length; i++)
			{
				Assert.Equal(values[i], Serializer.Default.XmlDeserialize(root["v" + i], values[i].GetType()));
				Assert.Equal(values[i], Serializer.Default.TreeDeserialize(file, "v" + i, values[i].GetType()));
			}
			// A null is refused as a failed serialization, as on the other paths.
			Assert.Throws<SerializeException>(() => Serializer.Default.XmlSerialize(root, (object)null, typeof(Part[])));
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = old;
		}
	}

	[Fact]
	public void TreeRoundTripKeepsGridAndRejectsRaggedRows()
	{
		// The tree is formatted and reparsed from its defining text, so the printed form is tested
		// rather than only the in-memory tree.
		var file = new TreeFile();
		Serializer.Default.TreeSerialize(file, "Grid", Grid);
		file.Format(Formatters.Normal);
		var reread = new TreeFile(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(file.GetDefiningText()))));

		Assert.Equal(Grid, (int[,])Serializer.Default.TreeDeserialize(reread, "Grid", typeof(int[,])));
		// Rows of lengths 1 and 2 cannot form an int[,], so reading them must throw
		// DeserializeException.
		var ragged = new TreeFile(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes("Grid = ((1), (2, 3));"))));
		Assert.Throws<DeserializeException>(() => Serializer.Default.TreeDeserialize(ragged, "Grid", typeof(int[,])));
	}

	[Fact]
	public void PathfinderFindsShortestPathAndWalksItsLength()
	{
		// The direct edge a–c has length 5, but a–b–c is 1 + 1.5 = 2.5, so the shortest path goes
		// through b.
		var graph = new Graph().Edge("a", "b", 1).Edge("b", "c", 1.5).Edge("a", "c", 5);
		CompletedPath<string> path = new AStarPathfinder<string>(graph).FindShortestPath("a", "c");

		Assert.Equal(new[] { "a", "b", "c" }, path.Path);
		Assert.Equal(2.5, path.TotalLength);
		// After two GetNextNode calls the walk is at c, has covered the full 2.5 and reports
		// itself finished.
		var walk = (IPath<string>)path;
		walk.GetNextNode();
		Assert.Equal("c", walk.GetNextNode());
		Assert.Equal(2.5, walk.CurrentLength);
		Assert.True(walk.IsFinished);
	}

	[Fact]
	public void PathfinderReturnsNullWithoutPath()
	{
		// {a,b} and {c,d} are separate components, so the search runs out of nodes rather than
		// hitting the cap, and DidReachMaxIterations stays false.
		var pathfinder = new AStarPathfinder<string>(new Graph().Edge("a", "b", 1).Edge("c", "d", 1));

		Assert.Null(pathfinder.FindShortestPath("a", "d"));
		Assert.False(pathfinder.DidReachMaxIterations);
	}

	[Fact]
	public void PathfinderStopsAtIterationCap()
	{
		// Going from column 0 to 4 on a 5-wide strip takes four steps. A cap of 4 iterations stops
		// the search unfinished and flags the cap, while a cap of 5 finds the path of length 4.0.
		var pathfinder = new AStarPathfinder<ColRow>(new Strip { Width = 5 });

		Assert.Null(pathfinder.FindShortestPath(new ColRow(0, 0), new ColRow(4, 0), 4));
		Assert.True(pathfinder.DidReachMaxIterations);
		Assert.Equal(4.0, pathfinder.FindShortestPath(new ColRow(0, 0), new ColRow(4, 0), 5).TotalLength);
		Assert.False(pathfinder.DidReachMaxIterations);
	}

	[Fact]
	public void GridWrapperSearchesOnlyWithinOneRegion()
	{
		// Columns 0-1 are region 1, column 2 belongs to none, column 3 is region 2.
		short[,] flood = { { 1 }, { 1 }, { 0 }, { 2 } };
		// The flood array's first index is the column, giving four columns in a single row.
		var wrapper = new FloodedGridPathfinderWrapper(flood, new AStarPathfinder<ColRow>(new Strip { Width = 4 }));

		// (0,0) and (1,0) share region 1, so a path is found. Cells in regions 1 and 2 get null,
		// and so does a region-0 cell even when it is its own goal.
		Assert.NotNull(wrapper.FindShortestPath(new ColRow(0, 0), new ColRow(1, 0)));
		Assert.Null(wrapper.FindShortestPath(new ColRow(1, 0), new ColRow(3, 0)));
		Assert.Null(wrapper.FindShortestPath(new ColRow(2, 0), new ColRow(2, 0)));
	}

	[Fact]
	public void RouletteWheelPicksByWeight()
	{
		// Weights 1 and 3 give heavy a 3/4 chance, and the zero-weight entry is not kept, so Count
		// is 2.
		var wheel = new RouletteWheel<string>();
		wheel.Add("light", 1);
		wheel.Add("heavy", 3);
		wheel.Add("never", 0);

		// 4000 draws at 3/4 expect 3000 heavy picks with a standard deviation of about 27, so the
		// window of ±200 is about seven deviations wide.
		int heavy = Enumerable.Range(0, 4000).Count(i => wheel.PickRandom().Object == "heavy");

		Assert.Equal(2, wheel.Count);
		Assert.InRange(heavy, 2800, 3200);
	}

	[Fact]
	public void MultiDictionaryAddsRemovesAndListsValues()
	{
		// The repeated (1, "a") is stored once, values keep insertion order, and a key with no
		// values indexes as an empty sequence.
		var map = new MultiDictionary<int, string>(false);
		map.Add(1, "a");
		map.Add(1, "b");
		map.Add(1, "a");
		map.Add(2, "c");

		Assert.Equal(new[] { "a", "b" }, map[1]);
		Assert.True(map.Remove(1, "a"));
		// The pair is already gone, so the second removal returns false.
		Assert.False(map.Remove(1, "a"));
		Assert.True(map.Remove(2, "c"));
		Assert.Equal(new[] { "b" }, map[1]);
		Assert.Empty(map[2]);
		Assert.Empty(map[3]);
	}

	[Fact]
	public void IntRectGeometry()
	{
		// Read as (column, row, width, height): (0,0,4,4) covers columns 0 to 3, so column 3 is
		// inside and column 4 is not.
		var rect = new IntRect(0, 0, 4, 4);

		// Columns 2..7 meet 0..4 in 2..4 and rows 1..3 meet 0..4 in 1..3, giving (2,1,2,2); the
		// union with (5,5,1,1) spans 0..6 both ways.
		Assert.Equal(new IntRect(2, 1, 2, 2), rect.FindIntersection(new IntRect(2, 1, 5, 2)));
		Assert.Null(rect.FindIntersection(new IntRect(5, 5, 1, 1)));
		Assert.Equal(new IntRect(0, 0, 6, 6), rect.Union(new IntRect(5, 5, 1, 1)));
		Assert.True(rect.Contains(new ColRow(3, 0)));
		Assert.False(rect.Contains(new ColRow(4, 0)));
		// Each coordinate is clamped to the last covered cell: 7 becomes 3 and -2 becomes 0.
		Assert.Equal(new ColRow(3, 0), rect.ClampPoint(new ColRow(7, -2)));
		// Bounds are inclusive: columns 1 to 4 give width 4 and rows 1 to 5 give height 5; a
		// single point gives a rectangle containing it.
		Assert.Equal(new IntRect(1, 1, 4, 5), IntRect.BoundPoints(new ColRow(1, 1), new ColRow(4, 3), new ColRow(2, 5)));
		Assert.True(IntRect.BoundPoints(new ColRow(4, 3)).Contains(new ColRow(4, 3)));
		// A negative size is turned round: column 5 with width -3 covers 2 to 5, giving (2,0,3,1).
		Assert.Equal(new IntRect(2, 0, 3, 1), new IntRect(5, 1, -3, -1).Regularize());
	}

	[Fact]
	public void BoolTableSplitsAndJoinsRanges()
	{
		var table = new BoolTable(9);
		table.SetRange(2, 5, true);
		table[4] = false;

		// Clearing 4 splits the range set by SetRange into 2–3 and 5, and index 9 reads true as
		// well.
		Assert.Equal(new[] { 2, 3, 5, 9 }, Enumerable.Range(0, 12).Where(i => table[i]));
		table[4] = true;
		table.SetValues(new[] { 6, 7, 8 }, true);
		table[2] = false;
		// Setting 4 and 6 to 8 joins the runs, and clearing 2 leaves a single run from 3 to 9.
		Assert.Equal(new[] { 3, 4, 5, 6, 7, 8, 9 }, Enumerable.Range(0, 12).Where(i => table[i]));
	}

	[Fact]
	public void PathPartsAndAbsoluteExpansion()
	{
		// The filename and its stem come from the last part; the string form is the full path
		// resolved against the current directory.
		var path = new AbsolutePath("ships", "my.ship");

		Assert.Equal("my.ship", path.Filename);
		Assert.Equal("my", path.FilenameWithoutExtension);
		Assert.Equal(System.IO.Path.GetFullPath(System.IO.Path.Combine("ships", "my.ship")), (string)path);
		Assert.Equal((string)path, new AbsolutePath("ships") / "my.ship");
		Assert.Equal(Directory.GetCurrentDirectory(), new AbsolutePath());
		// Nested parts flatten: joining a with (b, c) gives the same string as Path.Combine of all
		// three.
		Assert.Equal(System.IO.Path.Combine("a", "b", "c"), new Halfling.Path(new Halfling.Path("a"), new Halfling.Path("b", "c")));
	}

	[Fact]
	public void StringToolsFormatsAndReadsBack()
	{
		string raw = "say \"hi\"\\\n\tbye";
		string formatted = StringTools.FormatString(raw, false);

		// Quotes and backslashes are escaped and newline and tab become \n and \t, all inside
		// surrounding quotes.
		Assert.Equal("\"say \\\"hi\\\"\\\\\\n\\tbye\"", formatted);
		Assert.Equal(raw, StringTools.DeformatString(formatted));
		// With false, a plain word comes back unquoted; with true, the empty string comes back as
		// a pair of quotes.
		Assert.Equal("plain", StringTools.FormatString("plain", false));
		Assert.Equal("\"\"", StringTools.FormatString("", true));
		// Deformatting also accepts a verbatim @-string with a doubled quote and surrounding
		// spaces, joins adjacent quoted pieces, and throws ArgumentException on an unknown escape
		// such as \q.
		Assert.Equal("a\"b", StringTools.DeformatString(" @\"a\"\"b\" "));
		Assert.Equal("abcd", StringTools.DeformatString("\"ab\" \"cd\""));
		Assert.Throws<ArgumentException>(() => StringTools.DeformatString("\"a\\q\""));
	}
}
