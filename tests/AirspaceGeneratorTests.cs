/*
 * Tests the airspace database generator end to end. Each test writes small DAFIF text tables into
 * a private temp folder, runs the generator on them, and reads the resulting .sdn binary back with
 * a reader that follows its layout field by field. Row and Par build tab-separated rows column by
 * column. WriteDafif lays out two boundaries and one special-use sector for the chosen country,
 * plus rows for FR and one more boundary that is listed for the country but left out. ReadSdn and
 * Find pick out the records to compare. The temp folder is both the DAFIF source and the output
 * folder, and MessageBoxes.Dismiss counts the error dialogs the generator shows.
 */
using System;
using System.Collections;
using System.IO;
using SoaringDotNET.Data;
using SoaringDotNET.Database;
using Xunit;

namespace GliderTools.Tests
{
	public class AirspaceGeneratorTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own random folder,
		/// which Dispose deletes with all its contents.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public AirspaceGeneratorTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// A tab-separated DAFIF row of the given width with the given columns set.
		/// </summary>
		static string Row(int width, params object[] cols)
		{
			// cols holds index/value pairs: Row(20, 0, "B1", 5, "H") gives "B1", four empty
			// fields, "H", then fourteen more empty fields. Unset columns stay empty strings, so
			// the joined row always has exactly width fields.
			string[] vals = new string[width];
			for (int i = 0; i < width; i++) vals[i] = "";
			for (int i = 0; i < cols.Length; i += 2) vals[(int)cols[i]] = (string)cols[i + 1];
			return string.Join("\t", vals);
		}

		static string Par(string id, string type, string name, string cls, string marker)
		{
			// Only the id, type, name, class and marker vary. The fixed columns let the first test
			// check that "120.800  MHZ" comes out as "120.800", upper "03500" as "3500" and lower
			// "00000GND" as "SFC".
			return Row(16, 0, id, 1, type, 2, name, 7, "LANGEN RADAR", 8, "120.800  MHZ", 10, cls, 12, "HX", 13, marker, 14, "03500", 15, "00000GND");
		}

		void Write(string file, params string[] rows)
		{
			File.WriteAllLines(Path.Combine(dir, file), rows);
		}

		/// <summary>
		/// Writes the six DAFIF files in bdry/ and suas/, or all in the root folder.
		/// </summary>
		void WriteDafif(bool subFolders, string country)
		{
			string bdry = subFolders ? "bdry/" : "", suas = subFolders ? "suas/" : "";
			Directory.CreateDirectory(Path.Combine(dir, "bdry"));
			Directory.CreateDirectory(Path.Combine(dir, "suas"));
			// B1, B3 and B4 are listed for the country and B2 for FR. The expected count of three
			// (B1, B4, S1A) shows that B3 is left out as well.
			Write(bdry + "bdry_ctry.txt", "B1\t1\t" + country, "B2\t1\tFR", "B3\t1\t" + country, "B4\t1\t" + country);
			Write(bdry + "bdry_par.txt", Par("B1", "7", "EGGS MATZ", "D", "L"), Par("B2", "6", "PARIS", "D", "L"),
				Par("B3", "6", "NOT LOW", "C", "H"), Par("B4", "11", "TMA", "D", "B"));
			// Column 5 is the segment kind. B1 is a line H from 50.5/8.25 to 50.75/8.25, then a
			// clockwise arc R to 50.5/8.5 round 50.5/8.25 with radius 15. B2 to B4 are circles C
			// given by centre and radius.
			Write(bdry + "bdry.txt",
				Row(20, 0, "B1", 5, "H", 8, "50.5", 10, "8.25", 12, "50.75", 14, "8.25"),
				Row(20, 0, "B1", 5, "R", 8, "50.75", 10, "8.25", 12, "50.5", 14, "8.5", 16, "50.5", 18, "8.25", 19, "15"),
				Row(20, 0, "B2", 5, "C", 16, "48.5", 18, "2.5", 19, "5"),
				Row(20, 0, "B3", 5, "C", 16, "49.5", 18, "8.5", 19, "5"),
				Row(20, 0, "B4", 5, "C", 16, "-10.5", 18, "-1.25", 19, "20"));
			// The generator joins the sector id and letter into the record id "S1A". S1 is an arc
			// L, and S2 lies in FR.
			Write(suas + "suas_ctry.txt", "S1\tA\t1\t" + country, "S2\tA\t1\tFR");
			Write(suas + "suas_par.txt",
				Row(15, 0, "S1", 1, "A", 2, "R", 3, "ED-R 1", 8, "BREMEN", 9, "123.4 X", 11, "B", 12, "FL100", 13, "00500", 14, "MON-FRI"),
				Row(15, 0, "S2", 1, "A", 2, "D", 3, "EXCLU", 11, "B", 12, "FL100", 13, "00500", 14, ""));
			Write(suas + "suas.txt",
				Row(21, 0, "S1", 1, "A", 6, "L", 9, "52", 11, "9", 13, "52.5", 15, "9", 17, "52.25", 19, "9", 20, "15"),
				Row(21, 0, "S2", 1, "A", 6, "C", 17, "48", 19, "2", 20, "3"));
		}

		/// <summary>
		/// Reads an .sdn file back: the header, then the records in file order.
		/// </summary>
		static ArrayList ReadSdn(string file, out string revision, out int count)
		{
			// Each record holds nine fields, then a segment count and that many segments of six
			// Int32 coordinates and a float radius. The class and types are single chars.
			ArrayList records = new ArrayList();
			using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
			{
				Assert.Equal((byte)'#', reader.ReadByte());
				revision = reader.ReadString();
				count = reader.ReadInt32();
				while (reader.BaseStream.Position < reader.BaseStream.Length)
				{
					Airspace a = new Airspace();
					a.id = reader.ReadString();
					a.name = reader.ReadString();
					a.airspaceClass = (AirspaceClasses)reader.ReadChar();
					a.airspaceType = (AirspaceTypes)reader.ReadChar();
					a.lowerBound = reader.ReadString();
					a.upperBound = reader.ReadString();
					a.remark = reader.ReadString();
					a.commName = reader.ReadString();
					a.radioFrequency = reader.ReadString();
					for (int n = reader.ReadInt32(); n > 0; n--)
					{
						AirspaceSegment s = new AirspaceSegment();
						s.type = (AirspaceSegmentTypes)reader.ReadChar();
						s.latFrom = reader.ReadInt32();
						s.lonFrom = reader.ReadInt32();
						s.latTo = reader.ReadInt32();
						s.lonTo = reader.ReadInt32();
						s.latCenter = reader.ReadInt32();
						s.lonCenter = reader.ReadInt32();
						s.radius = reader.ReadSingle();
						a.points.Add(s);
					}
					records.Add(a);
				}
			}
			return records;
		}

		static Airspace Find(ArrayList records, string id)
		{
			// Returns the first record with that id, or null, so an absent record fails the caller
			// with a null reference.
			foreach (Airspace a in records)
				if (a.id == id)
					return a;
			return null;
		}

		[Fact]
		public void GeneratesTheDatabaseOfOneCountry()
		{
			WriteDafif(true, "GM");
			new AirspaceGenerator().GenDatabase(dir, AppContents.CountryFromDafif("GM"), new DateTime(2024, 3, 5), dir);

			string revision;
			int count;
			ArrayList records = ReadSdn(Path.Combine(dir, "Germany.sdn"), out revision, out count);
			// The revision is the date as ddMMyyyy followed by the country code: 5 March 2024 and
			// GM give "05032024GM".
			Assert.Equal("05032024GM", revision);
			Assert.Equal(3, count);
			Assert.Equal(3, records.Count);

			Airspace ctr = Find(records, "B1");
			Assert.Equal("EGGS MATZ", ctr.name);
			Assert.Equal(AirspaceTypes.ControlZone, ctr.airspaceType);
			Assert.Equal(AirspaceClasses.D, ctr.airspaceClass);
			Assert.Equal("3500", ctr.upperBound);
			Assert.Equal("SFC", ctr.lowerBound);
			Assert.Equal("120.800", ctr.radioFrequency);
			Assert.Equal("LANGEN RADAR", ctr.commName);
			Assert.Equal(2, ctr.points.Count);
			AirspaceSegment line = (AirspaceSegment)ctr.points[0], arc = (AirspaceSegment)ctr.points[1];
			Assert.Equal(AirspaceSegmentTypes.Line, line.type);
			// Coordinates are degrees × 360000, with north negative. Latitude 50.5 gives -50.5 ×
			// 360000 = -18180000, longitude 8.25 gives 2970000, and 50.75 gives -18270000.
			Assert.Equal(-18180000, line.latFrom);
			Assert.Equal(2970000, line.lonFrom);
			Assert.Equal(-18270000, line.latTo);
			Assert.Equal(AirspaceSegmentTypes.ArcClock, arc.type);
			Assert.Equal(3060000, arc.lonTo);
			Assert.Equal(-18180000, arc.latCenter);
			Assert.Equal(15f, arc.radius);

			Airspace tma = Find(records, "B4"), r = Find(records, "S1A");
			Assert.Equal(AirspaceTypes.TerminalControlArea, tma.airspaceType);
			AirspaceSegment circle = (AirspaceSegment)tma.points[0];
			Assert.Equal(AirspaceSegmentTypes.Circle, circle.type);
			// South and west come out positive and negative: B4's centre at -10.5, -1.25 becomes
			// 3780000 and -450000.
			Assert.Equal(3780000, circle.latCenter);
			Assert.Equal(-450000, circle.lonCenter);

			Assert.Equal("ED-R 1", r.name);
			Assert.Equal(AirspaceTypes.Restricted, r.airspaceType);
			Assert.Equal("500", r.lowerBound);
			Assert.Equal("MON-FRI", r.remark);
			Assert.Equal("123.4", r.radioFrequency);
			AirspaceSegment ccw = (AirspaceSegment)r.points[0];
			Assert.Equal(AirspaceSegmentTypes.ArcCounterClock, ccw.type);
			// S1's arc ends at 52.5 (-18900000) round its centre at 52.25 (-18810000).
			Assert.Equal(-18900000, ccw.latTo);
			Assert.Equal(-18810000, ccw.latCenter);
		}

		[Fact]
		public void ReadsTheRootFolderAndKeepsTheUkMatzRule()
		{
			WriteDafif(false, "UK");
			// The tables sit in the root folder this time, and in UK the same type-7 row named
			// "EGGS MATZ" becomes a military aerodrome traffic zone, not a control zone.
			new AirspaceGenerator().GenDatabase(dir, AppContents.CountryFromDafif("UK"), new DateTime(2024, 12, 31), dir);

			string revision;
			int count;
			ArrayList records = ReadSdn(Path.Combine(dir, "United Kingdom.sdn"), out revision, out count);
			Assert.Equal("31122024UK", revision);
			Assert.Equal(3, count);
			Assert.Equal(AirspaceTypes.MilitaryAerodromeTraffic, Find(records, "B1").airspaceType);
		}

		[Fact]
		public void AppendKeepsTheRevisionAndAddsTheRecords()
		{
			DafifCountry country = AppContents.CountryFromDafif("FR");
			ArrayList first = new ArrayList(), second = new ArrayList();
			first.Add(new Airspace(AirspaceClasses.C));
			((Airspace)first[0]).id = "OLD";
			second.Add(new Airspace(AirspaceClasses.D));
			second.Add(new Airspace(AirspaceClasses.E));
			((Airspace)second[0]).id = "NEW1";
			((Airspace)second[1]).id = "NEW2";
			((Airspace)second[1]).points.Add(new AirspaceSegment());

			AirspaceGenerator.WriteDatabase(country, first, new DateTime(2020, 1, 2), dir);
			AirspaceGenerator.AppendDatabase(country, second, new DateTime(2030, 1, 1), dir);

			string revision;
			int count;
			ArrayList records = ReadSdn(Path.Combine(dir, "France.sdn"), out revision, out count);
			// Appending keeps the existing header, so the revision stays at 2020 though 2030 is
			// passed. The count grows from 1 to 3, and the new records follow the old one in
			// order, NEW2 with its one segment.
			Assert.Equal("02012020FR", revision);
			Assert.Equal(3, count);
			Assert.Equal("OLD", ((Airspace)records[0]).id);
			Assert.Equal(AirspaceClasses.C, ((Airspace)records[0]).airspaceClass);
			Assert.Equal(AirspaceClasses.D, ((Airspace)records[1]).airspaceClass);
			Assert.Single(((Airspace)records[2]).points);

			// appending to no file writes a new one with the given revision
			AirspaceGenerator.AppendDatabase(AppContents.CountryFromDafif("SZ"), second, new DateTime(2030, 1, 1), dir);
			ReadSdn(Path.Combine(dir, "Switzerland.sdn"), out revision, out count);
			Assert.Equal("01012030SZ", revision);
			Assert.Equal(2, count);
		}

		[Fact]
		public void ASectorListedUnderTwoCodesOfTheCountryIsKeptOnce()
		{
			WriteDafif(true, "GM");
			// S1A is listed under both GM and AU, and the country carries both keys. It must be
			// taken once, so it keeps one segment, the total stays 3 and no message appears.
			Write("suas/suas_ctry.txt", "S1\tA\t1\tGM", "S1\tA\t2\tAU");
			DafifCountry country = new DafifCountry();
			country.code = "GM";
			country.keys.Add("GM", null);
			country.keys.Add("AU", null);
			Assert.Equal(0, MessageBoxes.Dismiss(() => new AirspaceGenerator().GenDatabase(dir, country, new DateTime(2024, 3, 5), dir)));

			string revision;
			int count;
			ArrayList records = ReadSdn(Path.Combine(dir, "Germany.sdn"), out revision, out count);
			Assert.Equal(3, count);
			Assert.Single(Find(records, "S1A").points);
		}

		[Fact]
		public void AFailedReadShowsTheMessageAndKeepsTheOldDatabase()
		{
			string file = Path.Combine(dir, "Germany.sdn");
			// The existing database holds just "old", so any partial write would change its text.
			File.WriteAllText(file, "old");
			// no DAFIF files at all
			Assert.Equal(1, MessageBoxes.Dismiss(() => Assert.ThrowsAny<Exception>(() =>
				new AirspaceGenerator().GenDatabase(dir, AppContents.CountryFromDafif("GM"), new DateTime(2024, 3, 5), dir))));
			Assert.Equal("old", File.ReadAllText(file));

			// the boundaries are read, the special-use areas are not
			WriteDafif(true, "GM");
			// With only suas.txt absent, the boundaries are read before the failure. Even then one
			// message is shown, the call throws and the old file stays as it was.
			File.Delete(Path.Combine(dir, "suas/suas.txt"));
			Assert.Equal(1, MessageBoxes.Dismiss(() => Assert.ThrowsAny<Exception>(() =>
				new AirspaceGenerator().GenDatabase(dir, AppContents.CountryFromDafif("GM"), new DateTime(2024, 3, 5), dir))));
			Assert.Equal("old", File.ReadAllText(file));
		}
	}
}
