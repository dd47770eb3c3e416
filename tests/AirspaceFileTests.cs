/*
 * Tests the OpenAir and TNP airspace readers and writers on short inline files. They check the
 * fields and segments each reader builds, how import options set class and type, that written
 * files read back to the same airspaces, format detection, and that faulty input gives an empty
 * list. Coordinates are in 1/100 arc-seconds with north negative, so 50°10' N is -(50*3600 +
 * 10*60)*100 = -18060000 and 8° E is 2880000.
 */
using System.Collections;
using System.IO;
using System.Text;
using SoaringDotNET.Data;
using SoaringDotNET.FileFormats;
using SoaringDotNET.GUI;
using Xunit;

namespace GliderTools.Tests
{
	public class AirspaceFileTests
	{
		/// <summary>
		/// Three airspaces: a class D area outlined by DP points, one given in decimal minutes; a
		/// restricted area made of a DA arc and a counterclockwise DB arc around 50 N 9 E; and a
		/// danger circle of 2.5 NM. The first line, starting with *, is a comment.
		/// </summary>
		const string OpenAir =
			"* a comment line\n" +
			"AC D\nAN Frankfurt\nAL GND\nAH 3500\n" +
			"DP 50:00:00 N 008:00:00 E\nDP 50:10:00 N 008:00:00 E\nDP 50:10.5 N 008:20:00 E\n" +
			"AC R\nAN ED-R 1\nAL FL100\nAH FL200\n" +
			"V X=50:00:00 N 009:00:00 E\nDA 5,0,90\nV D=-\n" +
			"DB 50:00:00 N 009:07:47 E, 50:05:00 N 009:00:00 E\n" +
			"AC Q\nAN Danger 2\nAL SFC\nAH 2000 AGL\nV X=49:00:00 N 001:00:00 W\nDC 2.5\n";

		/// <summary>
		/// Three blocks, each ended by #. The first is included and has lines and both arc
		/// directions; the second has INCLUDE=NO; the third is a circle with class X. The first
		/// line starts with * and contains AC, which must not count as an OpenAir class line.
		/// </summary>
		const string Tnp =
			"* AC comment lines are skipped\n" +
			"INCLUDE=YES\nTITLE=LANGEN\nTYPE=CTA/CTR\nCLASS=D\nRADIO=119.900\nACTIVE=ALWAYS\nBASE=GND\nTOPS=3500ALT\n" +
			"POINT=N500000 E0080000\nPOINT=N501000 E0080000\n" +
			"CLOCKWISE RADIUS=5 CENTRE=N500500 E0081000 TO=N500000 E0082000\n" +
			"ANTI-CLOCKWISE RADIUS=2.5 CENTRE=N500000 E0081000 TO=N500000 E0080000\n#\n" +
			"INCLUDE=NO\nTITLE=SKIPPED\nTYPE=DANGER\nPOINT=N400000 E0080000\nPOINT=N410000 E0080000\n#\n" +
			"INCLUDE=YES\nTITLE=WESTON\nTYPE=DANGER\nCLASS=X\nBASE=SFC\nTOPS=FL65\n" +
			"CIRCLE RADIUS=2.5 CENTRE=N510000 W0010000\n#\nEND\n";

		/// <summary>
		/// Feeds a string to the readers as ASCII bytes, as a file would.
		/// </summary>
		static StreamReader Reader(string text)
		{
			return new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(text)));
		}

		static AirspaceSegment Seg(Airspace a, int i)
		{
			return (AirspaceSegment)a.points[i];
		}

		/// <summary>
		/// Great circle distance in nautical miles between two coordinates in 1/100 arc-seconds.
		/// </summary>
		static double Distance(int lat1, int lon1, int lat2, int lon2)
		{
			return new WgsPoint(lat1, lon1).distanceNM(new WgsPoint(lat2, lon2));
		}

		[Fact]
		public void ReadsOpenAir()
		{
			ArrayList spaces = new SUAFileHandlerOpenAir().ReadFile(Reader(OpenAir));
			Assert.Equal(3, spaces.Count);

			Airspace ctr = (Airspace)spaces[0];
			// Names come back upper-cased, and a bare number as upper bound gets MSL appended.
			Assert.Equal("FRANKFURT", ctr.name);
			Assert.Equal(AirspaceTypes.ControlArea, ctr.airspaceType);
			Assert.Equal(AirspaceClasses.D, ctr.airspaceClass);
			Assert.Equal("GND", ctr.lowerBound);
			Assert.Equal("3500MSL", ctr.upperBound);
			// two lines and the one that closes the outline
			Assert.Equal(3, ctr.points.Count);
			// The first DP only sets the start, so segment 0 ends at the second point, 50:10 N.
			// Segment 1 ends at 50:10.5 N = (180000 + 630)*100 = 18063000, negated for north, and
			// at 8:20 E = 3000000.
			Assert.Equal(-18060000, Seg(ctr, 0).latTo);
			Assert.Equal(-18063000, Seg(ctr, 1).latTo);
			Assert.Equal(3000000, Seg(ctr, 1).lonTo);
			Assert.Equal(AirspaceSegmentTypes.Line, Seg(ctr, 2).type);
			// The closing line returns to the first point, 50 N 8 E.
			Assert.Equal(-18000000, Seg(ctr, 2).latTo);
			Assert.Equal(2880000, Seg(ctr, 2).lonTo);

			Airspace r = (Airspace)spaces[1];
			Assert.Equal(AirspaceTypes.Restricted, r.airspaceType);
			// AC R sets only the type; the class stays Unknown.
			Assert.Equal(AirspaceClasses.Unknown, r.airspaceClass);
			// the DB arc ends where the DA arc began: nothing to close
			Assert.Equal(2, r.points.Count);
			AirspaceSegment da = Seg(r, 0);
			Assert.Equal(AirspaceSegmentTypes.ArcClock, da.type);
			Assert.Equal(5f, da.radius);
			// DA 5,0,90 starts 5 NM due north of the centre, which is 5 minutes of latitude: 50:05
			// N = -18030000, at the centre's 9 E = 3240000.
			Assert.Equal(-18030000, da.latFrom);
			Assert.Equal(3240000, da.lonFrom);
			Assert.Equal(5.0, Distance(da.latCenter, da.lonCenter, da.latTo, da.lonTo), 3);
			// Bearing 90 ends 5 NM east, about 5/cos 50° ≈ 7.78 minutes of longitude, so near
			// 3240000 + 7.78*6000 ≈ 3286670.
			Assert.InRange(da.lonTo, 3286000, 3287500);
			AirspaceSegment db = Seg(r, 1);
			Assert.Equal(AirspaceSegmentTypes.ArcCounterClock, db.type);
			// V D=- makes the DB arc counterclockwise. Its radius comes from the centre and end
			// points rather than from the file, hence the one-decimal tolerance.
			Assert.Equal(-18030000, db.latTo);
			Assert.Equal(5.0, db.radius, 1);

			Airspace q = (Airspace)spaces[2];
			Assert.Equal(AirspaceTypes.Danger, q.airspaceType);
			Assert.Equal("2000 AGL", q.upperBound);
			AirspaceSegment dc = Seg(q, 0);
			Assert.Single(q.points);
			Assert.Equal(AirspaceSegmentTypes.Circle, dc.type);
			Assert.Equal(2.5f, dc.radius);
			// 49 N is -49*3600*100 = -17640000; west is negative, so 1 W is -360000.
			Assert.Equal(-17640000, dc.latCenter);
			Assert.Equal(-360000, dc.lonCenter);

			// degrees and minutes without seconds
			Assert.Equal(0, MessageBoxes.Dismiss(() => spaces = new SUAFileHandlerOpenAir().ReadFile(Reader(
				"AC Q\nAN PLAIN\nDP 50:00 N 008:00 E\nDP 50:10 N 008:00 E\nV X=50:05 N 008:00 E\nDB 50:10 N 008:00 E, 50:00 N 008:00 E\n"))));
			Airspace plain = (Airspace)Assert.Single(spaces);
			// A line, then the DB arc back to the first point. The arc closes the outline, so no
			// closing line is added; the arc centre is 50:05 N 8 E.
			Assert.Equal(2, plain.points.Count);
			Assert.Equal(-18060000, Seg(plain, 0).latTo);
			Assert.Equal(-18030000, Seg(plain, 1).latCenter);
			Assert.Equal(2880000, Seg(plain, 1).lonCenter);
		}

		[Fact]
		public void ImportOptionsSetClassAndType()
		{
			string file = "";
			// Five circles of 1 NM around 50 N 9 E; each entry completes the AC line with a class
			// code and adds an AN line.
			foreach (string space in new string[] { "R\nAN FX ONE", "R\nAN SX TWO", "R\nAN TMZ THREE", "CTR\nAN HX FOUR", "CTR\nAN OTHER" })
				file += "AC " + space + "\nV X=50:00:00 N 009:00:00 E\nDC 1\n";
			SUAFileHandlerOpenAir handler = new SUAFileHandlerOpenAir();

			// name prefixes win over the forced type
			ArrayList spaces = handler.ReadFile(Reader(file), true, AirspaceClasses.E, false, SUATypes.Danger, true);
			Assert.Equal(AirspaceClasses.F, ((Airspace)spaces[0]).airspaceClass);
			Assert.Equal(AirspaceTypes.Soaring, ((Airspace)spaces[1]).airspaceType);
			Assert.Equal(AirspaceTypes.TMZ, ((Airspace)spaces[2]).airspaceType);
			Assert.Equal(AirspaceClasses.D, ((Airspace)spaces[3]).airspaceClass);
			// a control zone without class takes the default class, other types keep none
			Assert.Equal(AirspaceClasses.E, ((Airspace)spaces[4]).airspaceClass);
			Assert.Equal(AirspaceClasses.Unknown, ((Airspace)spaces[1]).airspaceClass);

			// With these options every airspace comes back Military and class G, even the prefixed
			// names that set class or type in the first call.
			spaces = handler.ReadFile(Reader(file), false, AirspaceClasses.G, true, SUATypes.Military, true);
			foreach (Airspace a in spaces)
			{
				Assert.Equal(AirspaceTypes.Military, a.airspaceType);
				Assert.Equal(AirspaceClasses.G, a.airspaceClass);
			}
		}

		[Fact]
		public void WritesOpenAirThatReadsBack()
		{
			ArrayList spaces = new SUAFileHandlerOpenAir().ReadFile(Reader(OpenAir));
			ArrayList elements = new ArrayList();
			// The wrappers hand the airspaces to WriteFile; the fourth airspace, of type Other,
			// has no outline.
			elements.Add(new ClassTCA((Airspace)spaces[0]));
			elements.Add(new ClassProhibited((Airspace)spaces[1]));
			elements.Add(new AirspaceElement((Airspace)spaces[2]));
			Airspace other = new Airspace();
			other.airspaceType = AirspaceTypes.Other;
			elements.Add(new ClassG(other));

			ArrayList back = new SUAFileHandlerOpenAir().ReadFile(Reader(Write(new SUAFileHandlerOpenAir(), elements)));
			// a type that OpenAir has no code for is left out
			AssertSame(spaces, back);
		}

		[Fact]
		public void OpenAirOutlineStartingWithAnArcKeepsItsSegmentsWhenWrittenAgain()
		{
			// The outline begins with a DB arc, so the reader must take the arc's start as the
			// outline's start. That gives the arc, a line to 49:50 N, and a line back to 50:05 N.
			string text = "AC R\nAN ARC FIRST\nAL GND\nAH FL100\nV X=50:00:00 N 009:00:00 E\n" +
				"DB 50:05:00 N 009:00:00 E, 50:00:00 N 009:07:47 E\nDP 49:50:00 N 009:00:00 E\n";
			ArrayList spaces = new SUAFileHandlerOpenAir().ReadFile(Reader(text));
			// the arc, the line and the one that closes the outline
			Assert.Equal(3, ((Airspace)Assert.Single(spaces)).points.Count);
			ArrayList elements = new ArrayList();
			elements.Add(new ClassProhibited((Airspace)spaces[0]));
			// Writing and reading again must keep all three segments in order.
			AssertSame(spaces, new SUAFileHandlerOpenAir().ReadFile(Reader(Write(new SUAFileHandlerOpenAir(), elements))));
		}

		[Fact]
		public void ReadsTimNewportPeace()
		{
			ArrayList spaces = new SUAFileHandlerTimNewport().ReadFile(Reader(Tnp));
			// The INCLUDE=NO block is dropped, leaving two.
			Assert.Equal(2, spaces.Count);

			Airspace a = (Airspace)spaces[0];
			Assert.Equal("LANGEN", a.name);
			Assert.Equal(AirspaceTypes.ControlArea, a.airspaceType);
			Assert.Equal(AirspaceClasses.D, a.airspaceClass);
			Assert.Equal("119.900", a.radioFrequency);
			// RADIO goes to radioFrequency and ACTIVE to remark; TOPS=3500ALT becomes 3500ALTMSL.
			Assert.Equal("ALWAYS", a.remark);
			Assert.Equal("3500ALTMSL", a.upperBound);
			Assert.Equal(3, a.points.Count);
			Assert.Equal(AirspaceSegmentTypes.Line, Seg(a, 0).type);
			Assert.Equal(-18060000, Seg(a, 0).latTo);
			AirspaceSegment cw = Seg(a, 1);
			Assert.Equal(AirspaceSegmentTypes.ArcClock, cw.type);
			// The clockwise arc starts at the last point, 50:10 N. It is centred on 50:05 N 8:10 E
			// (2940000) and ends at 8:20 E.
			Assert.Equal(-18060000, cw.latFrom);
			Assert.Equal(-18030000, cw.latCenter);
			Assert.Equal(2940000, cw.lonCenter);
			Assert.Equal(3000000, cw.lonTo);
			// The anticlockwise arc ends at the first point, so there is no closing line and only
			// three segments.
			Assert.Equal(AirspaceSegmentTypes.ArcCounterClock, Seg(a, 2).type);
			Assert.Equal(2.5f, Seg(a, 2).radius);

			Airspace w = (Airspace)spaces[1];
			Assert.Equal("WESTON", w.name);
			Assert.Equal(AirspaceTypes.Danger, w.airspaceType);
			// CLASS=X is no known class and reads as Unknown; 51 N is -18360000.
			Assert.Equal(AirspaceClasses.Unknown, w.airspaceClass);
			Assert.Equal("FL65", w.upperBound);
			Assert.Equal(AirspaceSegmentTypes.Circle, Seg(w, 0).type);
			Assert.Equal(-18360000, Seg(w, 0).latCenter);
			Assert.Equal(-360000, Seg(w, 0).lonCenter);

			// lines handed in as they are: an include value in any case counts
			ArrayList lines = new ArrayList(Tnp.Replace("INCLUDE=YES\nTITLE=WESTON", "Include=Yes\nTITLE=WESTON").Split('\n'));
			spaces = new SUAFileHandlerTimNewport().ReadFile(lines, false, AirspaceClasses.C, false, SUATypes.Unknown, false);
			Assert.Equal("WESTON", ((Airspace)spaces[1]).name);
		}

		[Fact]
		public void WritesTimNewportPeaceThatReadsBack()
		{
			ArrayList spaces = new SUAFileHandlerTimNewport().ReadFile(Reader(Tnp));
			((Airspace)spaces[0]).id = "EDR1";
			((Airspace)spaces[1]).id = "EGD123";
			ArrayList elements = new ArrayList();
			elements.Add(new ClassF((Airspace)spaces[0]));
			elements.Add(new ClassSoaring((Airspace)spaces[1]));

			string text = Write(new SUAFileHandlerTimNewport(), elements);
			// only restricted-style types carry their id in the title
			Assert.Contains("TITLE=LANGEN" + System.Environment.NewLine, text);
			Assert.Contains("TITLE=EGD123:WESTON", text);
			((Airspace)spaces[1]).name = "EGD123:WESTON";

			// The expected WESTON name now carries the id prefix, as the reader keeps it in the
			// name.
			AssertSame(spaces, new SUAFileHandlerTimNewport().ReadFile(Reader(text)));
		}

		[Fact]
		public void DetectsTheFileFormat()
		{
			// A fresh temporary folder, deleted with its files in finally even when an assertion
			// fails.
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			try
			{
				// The third text holds only a comment and END, so no format is found. Tnp mentions
				// AC in a comment yet still counts as TNP.
				string[] texts = { Tnp, OpenAir, "* nothing here\nEND\n" };
				SUAFileFormat[] formats = { SUAFileFormat.TNP, SUAFileFormat.OpenAir, SUAFileFormat.Unknown };
				for (int i = 0; i < texts.Length; i++)
				{
					string file = Path.Combine(dir, i + ".txt");
					File.WriteAllText(file, texts[i]);
					Assert.Equal(formats[i], SUAFileHandlerBase.DetectSUAFileFormat(file));
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void FaultyFilesShowTheMessageAndReturnNothing()
		{
			// Each faulty file must give 1 from Dismiss and an empty list, not a partial one.
			ArrayList spaces = null;
			// An arc with no V X= centre.
			Assert.Equal(1, MessageBoxes.Dismiss(() => spaces = new SUAFileHandlerOpenAir().ReadFile(Reader("AC R\nAN NO CENTRE\nDA 5,0,90\n"))));
			Assert.Empty(spaces);
			// Points followed by a circle in one airspace.
			Assert.Equal(1, MessageBoxes.Dismiss(() => spaces = new SUAFileHandlerOpenAir().ReadFile(Reader("AC R\nAN X\nV X=50:00:00 N 009:00:00 E\nDP 50:00:00 N 008:00:00 E\nDP 50:01:00 N 008:00:00 E\nDC 1\n"))));
			Assert.Empty(spaces);
			// A TNP arc with no point before it.
			Assert.Equal(1, MessageBoxes.Dismiss(() => spaces = new SUAFileHandlerTimNewport().ReadFile(Reader("TITLE=A\nCLOCKWISE RADIUS=5 CENTRE=N500500 E0081000 TO=N500000 E0082000\n"))));
			Assert.Empty(spaces);
		}

		static string Write(SUAFileHandlerBase handler, ArrayList elements)
		{
			MemoryStream stream = new MemoryStream();
			StreamWriter writer = new StreamWriter(stream);
			handler.WriteFile(elements, writer);
			// Empties the StreamWriter buffer so the stream holds everything WriteFile wrote
			// before it is read.
			writer.Flush();
			return Encoding.ASCII.GetString(stream.ToArray());
		}

		/// <summary>
		/// Compares names, types, classes, bounds and segments; id, remark and radio are not
		/// checked.
		/// </summary>
		static void AssertSame(ArrayList expected, ArrayList actual)
		{
			Assert.Equal(expected.Count, actual.Count);
			for (int i = 0; i < expected.Count; i++)
			{
				Airspace e = (Airspace)expected[i], a = (Airspace)actual[i];
				Assert.Equal(e.name, a.name);
				Assert.Equal(e.airspaceType, a.airspaceType);
				Assert.Equal(e.airspaceClass, a.airspaceClass);
				Assert.Equal(e.lowerBound, a.lowerBound);
				Assert.Equal(e.upperBound, a.upperBound);
				Assert.Equal(e.points.Count, a.points.Count);
				for (int j = 0; j < e.points.Count; j++)
				{
					AirspaceSegment s = Seg(e, j), t = Seg(a, j);
					Assert.Equal(s.type, t.type);
					int[] x = { s.latFrom, s.lonFrom, s.latTo, s.lonTo, s.latCenter, s.lonCenter };
					int[] y = { t.latFrom, t.lonFrom, t.latTo, t.lonTo, t.latCenter, t.lonCenter };
					for (int k = 0; k < x.Length; k++)
						Assert.InRange(y[k] - x[k], -50, 50);
					Assert.Equal(s.radius, t.radius, 2);
				}
			}
		}
	}
}
