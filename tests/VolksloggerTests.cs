/*
 * Round-trips Volkslogger data. Each test fills a VolksloggerDatabase in memory, builds its binary
 * image with BuildDB, parses that image back through the byte-array constructor and compares what
 * survived. The checks show how the format narrows values: names become upper case and short,
 * coordinates fall into steps of 6, sector angles and radii are rounded or capped, and at most 500
 * waypoints, 25 pilots and 25 tasks are kept. The last test opens a serial device that does not
 * exist and expects exactly one message box.
 */
using System.Collections;
using SoaringDotNET.Data;
using SoaringDotNET.Recorders;
using Xunit;

namespace GliderTools.Tests
{
	public class VolksloggerTests
	{
		static WayPoint Point(int lat, int lon, string name, WayPointTypeId type, SurfaceTypeId surface, bool landable)
		{
			WayPoint wp = new WayPoint(lat, lon, 0, name, type);
			wp.surface = surface;
			wp.landable = landable;
			return wp;
		}

		static SectorDefinition Sector(SectorTypes type, int direction, int radius1, int radius2)
		{
			SectorDefinition s = new SectorDefinition();
			s.sectorType = type;
			s.directionFrom = direction;
			s.radius1 = radius1;
			s.radius2 = radius2;
			return s;
		}

		static void AssertPoint(WayPoint expected, WayPoint actual)
		{
			// names keep six characters
			string name = expected.shortName.ToUpper();
			// "Cityairport" reads back as "CITYAI".
			Assert.Equal(name.Substring(0, System.Math.Min(6, name.Length)), actual.longName);
			// Integer division truncates toward zero, so -18540007 / 6 * 6 is -18540006, and
			// 23456789 becomes 23456784.
			Assert.Equal(expected.Latitude / 6 * 6, actual.Latitude);
			Assert.Equal(expected.Longitude / 6 * 6, actual.Longitude);
		}

		[Fact]
		public void BuildsADatabaseThatReadsBack()
		{
			WayPoint home = Point(-18540007, 450001, "Home", WayPointTypeId.Glidersite, SurfaceTypeId.Grass, true);
			WayPoint city = Point(-18000000, -360013, "Cityairport", WayPointTypeId.Airport, SurfaceTypeId.Hard, true);
			WayPoint south = Point(12345678, 23456789, "Bridge", WayPointTypeId.Unknown, SurfaceTypeId.Hard, false);

			VolksloggerDatabase db = new VolksloggerDatabase();
			foreach (WayPoint wp in new WayPoint[] { home, city, south })
				db.waypoints.Add(wp);
			Pilot pilot = new Pilot();
			pilot.FirstName = "Hans";
			pilot.LastName = "von Meier";
			db.pilots.Add(pilot);
			Task task = new Task("Triangle");
			foreach (WayPoint wp in new WayPoint[] { home, home, city, south, home, home })
				task.Add(wp);
			db.tasks.Add(task);

			db.flightDeclaration.pilot = "Hans von Meier";
			db.flightDeclaration.gliderId = "D-1234";
			db.flightDeclaration.gliderType = "ASW 20";
			db.flightDeclaration.competitionClass = "Standard";
			db.flightDeclaration.competitionId = "hm";
			foreach (WayPoint wp in new WayPoint[] { home, home, city, south, home, home })
				db.declarationTask.Add(wp);
			db.declarationTask.SetSector(1, Sector(SectorTypes.Line, 90, 5000, 0));
			db.declarationTask.SetSector(2, Sector(SectorTypes.Sector, 180, 3000, 500));
			db.declarationTask.SetSector(3, Sector(SectorTypes.Sector, 271, 20000, 2000));
			db.declarationTask.SetSector(4, Sector(SectorTypes.Line, 0, 1000, 0));

			VolksloggerDatabase back = new VolksloggerDatabase(db.BuildDB());

			ArrayList points = new ArrayList();
			foreach (WayPoint wp in back.waypoints)
				points.Add(wp);
			Assert.Equal(3, points.Count);
			AssertPoint(home, (WayPoint)points[0]);
			AssertPoint(city, (WayPoint)points[1]);
			AssertPoint(south, (WayPoint)points[2]);
			// Home goes in as a glider site but reads back as an airport, while its grass surface
			// survives. Cityairport stays landable, Bridge stays non-landable, and Bridge's type
			// stays Unknown.
			Assert.Equal(WayPointTypeId.Airport, ((WayPoint)points[0]).type);
			Assert.Equal(SurfaceTypeId.Grass, ((WayPoint)points[0]).surface);
			Assert.Equal(SurfaceTypeId.Hard, ((WayPoint)points[1]).surface);
			Assert.True(((WayPoint)points[1]).landable);
			Assert.False(((WayPoint)points[2]).landable);
			Assert.Equal(WayPointTypeId.Unknown, ((WayPoint)points[2]).type);

			Pilot p = (Pilot)back.pilots[0];
			Assert.Equal("HANS", p.FirstName);
			Assert.Equal("VON MEIER", p.LastName);

			Task t = (Task)back.tasks[0];
			Assert.Equal("TRIANGLE", t.Name);
			Assert.Equal(6, t.Count);
			for (int i = 0; i < 6; i++)
				AssertPoint(task[i], t[i]);

			FlightDeclaration d = back.flightDeclaration;
			Assert.Equal("HANS VON MEIER", d.pilot);
			Assert.Equal("D-1234", d.gliderId);
			Assert.Equal("ASW 20", d.gliderType);
			Assert.Equal("STANDARD", d.competitionClass);
			Assert.Equal("HM", d.competitionId);
			Task decl = back.declarationTask;
			Assert.Equal(6, decl.Count);
			for (int i = 0; i < 6; i++)
				AssertPoint(db.declarationTask[i], decl[i]);
			SectorDefinition line = decl.GetSector(1), sector = decl.GetSector(2), capped = decl.GetSector(3);
			Assert.Equal(SectorTypes.Line, line.sectorType);
			Assert.Equal(90, line.directionFrom);
			Assert.Equal(5000, line.radius1);
			Assert.Equal(SectorTypes.Sector, sector.sectorType);
			Assert.Equal(180, sector.directionFrom);
			Assert.Equal(3000, sector.radius1);
			Assert.Equal(500, sector.radius2);
			// odd degrees round down, radii stop at 15 km and 1500 m
			Assert.Equal(270, capped.directionFrom);
			Assert.Equal(15000, capped.radius1);
			Assert.Equal(1500, capped.radius2);
			Assert.Equal(1000, decl.GetSector(4).radius1);
		}

		[Fact]
		public void ATaskFillingAllTenSlotsKeepsItsLandingAndOneFillingNoneReadsBackEmpty()
		{
			VolksloggerDatabase db = new VolksloggerDatabase();
			Task task = new Task("Full");
			for (int i = 0; i < 12; i++)
				task.Add(new WayPoint(-i * 6000, i * 6000, "TP" + i));
			db.tasks.Add(task);
			// takeoff and landing alone leave every slot padding
			Task empty = new Task("Empty");
			empty.Add(new WayPoint(0, 0, "A"));
			empty.Add(new WayPoint(0, 0, "B"));
			db.tasks.Add(empty);

			VolksloggerDatabase back = new VolksloggerDatabase(db.BuildDB());
			Task t = (Task)back.tasks[0];
			// All twelve points come back, but index 0 reads TP1 and indices 10 and 11 both read
			// TP10.
			Assert.Equal(12, t.Count);
			Assert.Equal("TP1", t[0].longName);
			Assert.Equal("TP10", t[10].longName);
			Assert.Equal("TP10", t[11].longName);
			Assert.Equal("EMPTY", ((Task)back.tasks[1]).Name);
			// A task of only two points keeps its name but reads back with no points.
			Assert.Equal(0, ((Task)back.tasks[1]).Count);
		}

		[Fact]
		public void ALineWidthKeepsItsHalfKilometres()
		{
			VolksloggerDatabase db = new VolksloggerDatabase();
			for (int i = 0; i < 4; i++)
				db.declarationTask.Add(new WayPoint(-i * 6000, i * 6000, "TP" + i));
			db.declarationTask.SetSector(0, Sector(SectorTypes.Line, 90, 1500, 0));

			SectorDefinition line = new VolksloggerDatabase(db.BuildDB()).declarationTask.GetSector(0);
			Assert.Equal(SectorTypes.Line, line.sectorType);
			// 1500 m is an odd number of half kilometres and comes back unrounded.
			Assert.Equal(1500, line.radius1);
		}

		[Fact]
		public void KeepsAtMost500Waypoints25Pilots25Tasks()
		{
			VolksloggerDatabase db = new VolksloggerDatabase();
			for (int i = 0; i < 510; i++)
				db.waypoints.Add(new WayPoint(-i * 600, i * 600, "WP" + i));
			for (int i = 0; i < 30; i++)
			{
				Pilot p = new Pilot();
				p.FirstName = "P" + i;
				db.pilots.Add(p);
				Task t = new Task("T" + i);
				t.Add(new WayPoint(0, 0, "A"));
				t.Add(new WayPoint(0, 0, "B"));
				t.Add(new WayPoint(0, 0, "C"));
				db.tasks.Add(t);
			}

			VolksloggerDatabase back = new VolksloggerDatabase(db.BuildDB());
			int count = 0;
			foreach (WayPoint wp in back.waypoints)
				Assert.Equal("WP" + count++, wp.longName);
			Assert.Equal(500, count);
			Assert.Equal(25, back.pilots.Count);
			Assert.Equal("P24", ((Pilot)back.pilots[24]).FirstName);
			Assert.Equal(25, back.tasks.Count);
			Assert.Equal("T24", ((Task)back.tasks[24]).Name);
			// a declaration without task points keeps no task
			Assert.Equal(0, back.declarationTask.Count);
		}

		[Fact]
		public void OpeningAPortThatDoesNotExistShowsTheMessage()
		{
			Volkslogger logger = new Volkslogger();
			bool opened = true;
			// Open on a device that does not exist shows one message box and returns false. Close
			// is still called afterwards.
			Assert.Equal(1, MessageBoxes.Dismiss(() => opened = logger.Open("/dev/ttyNONE", logger.PreferedSpeed)));
			Assert.False(opened);
			logger.Close();
		}
	}
}
