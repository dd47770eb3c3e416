using System;
using System.IO;
using System.Text;
using SoaringDotNET.Database;
using Xunit;

namespace GliderTools.Tests
{
	public class TerrainGeneratorTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public TerrainGeneratorTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// The height of a 30 arc-second cell counted from 90 N and 180 W, some of them negative.
		/// </summary>
		static short Height(int row, int col)
		{
			return (short)((row * 31 + col * 7) % 9000 - 500);
		}

		/// <summary>
		/// Writes rows first to last of a 4800 x 6000 tile whose top left corner is lat, lon; the
		/// rows above are left sparse, the rows below are cut.
		/// </summary>
		void WriteTile(string name, int lat, int lon, int first, int last)
		{
			using (FileStream stream = new FileStream(Path.Combine(dir, name), FileMode.Create))
			{
				stream.Seek(first * 9600L, SeekOrigin.Begin);
				byte[] row = new byte[9600];
				for (int r = first; r <= last; r++)
				{
					for (int c = 0; c < 4800; c++)
					{
						short h = Height((90 - lat) * 120 + r, (lon + 180) * 120 + c);
						row[2 * c] = (byte)(h >> 8);
						row[2 * c + 1] = (byte)h;
					}
					stream.Write(row, 0, row.Length);
				}
			}
		}

		static int ReadInt(BinaryReader reader)
		{
			byte[] b = reader.ReadBytes(4);
			Array.Reverse(b);
			return BitConverter.ToInt32(b, 0);
		}

		static int ReadUShort(BinaryReader reader)
		{
			return reader.ReadByte() << 8 | reader.ReadByte();
		}

		static float ReadFloat(BinaryReader reader)
		{
			byte[] b = reader.ReadBytes(4);
			Array.Reverse(b);
			return BitConverter.ToSingle(b, 0);
		}

		/// <summary>
		/// Builds the database of the box and checks its header, record list, terrain header and
		/// every height against the tiles.
		/// </summary>
		void BuildAndCheck(double top, double left, double bottom, double right)
		{
			SoaringPilotTerrainGenerator generator = new SoaringPilotTerrainGenerator();
			generator.DEMFilePath = dir;
			string file = Path.Combine(dir, "out.pdb");
			generator.BuildSPTerrainDB(file, top, left, bottom, right);

			int rows = (int)Math.Round((top - bottom) * 120) + 1, cols = (int)Math.Round((right - left) * 120) + 1;
			using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
			{
				Assert.Equal("SoaringPilot_terrain_db", Encoding.ASCII.GetString(reader.ReadBytes(32)).TrimEnd('\0'));
				Assert.Equal(0, ReadUShort(reader));
				Assert.Equal(10, ReadUShort(reader));
				double created = (DateTime.Now - new DateTime(1904, 1, 1)).TotalSeconds;
				Assert.InRange((uint)ReadInt(reader), created - 600, created + 1);
				reader.ReadBytes(20);
				Assert.Equal("STerSoar", Encoding.ASCII.GetString(reader.ReadBytes(8)));
				reader.ReadBytes(8);
				Assert.Equal(rows + 1, ReadUShort(reader));

				int offset = 78 + (rows + 1) * 8 + 2;
				for (int i = 0; i <= rows; i++)
				{
					Assert.Equal(offset, ReadInt(reader));
					Assert.Equal(i, ReadInt(reader));
					offset += i == 0 ? 12 : cols * 2;
				}
				reader.ReadBytes(2);
				Assert.Equal((float)top, ReadFloat(reader));
				Assert.Equal((float)left, ReadFloat(reader));
				Assert.Equal(rows, ReadUShort(reader));
				Assert.Equal(cols, ReadUShort(reader));

				int row0 = (int)Math.Round((90 - top) * 120), col0 = (int)Math.Round((left + 180) * 120);
				for (int r = 0; r < rows; r++)
					for (int c = 0; c < cols; c++)
						Assert.Equal(Height(row0 + r, col0 + c), (short)ReadUShort(reader));
				Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
			}
		}

		[Fact]
		public void CutsABoxInsideOneTile()
		{
			WriteTile("W020N90.DEM", 90, -20, 60, 90);
			BuildAndCheck(89.5, 5, 89.25, 5.5);
		}

		[Fact]
		public void CutsABoxAcrossTwoTilesSideBySide()
		{
			WriteTile("W020N90.DEM", 90, -20, 60, 90);
			WriteTile("E020N90.DEM", 90, 20, 60, 90);
			BuildAndCheck(89.5, 19.5, 89.25, 20.5);
		}

		[Fact]
		public void CutsABoxAcrossTwoTilesOneAboveTheOther()
		{
			WriteTile("W020N90.DEM", 90, -20, 5970, 5999);
			WriteTile("W020N40.DEM", 40, -20, 0, 30);
			BuildAndCheck(40.25, 5, 39.75, 5.5);
		}

		[Fact]
		public void CutsABoxWhoseBottomEdgeLiesInTheFirstRowOfTheLowerTile()
		{
			WriteTile("W020N90.DEM", 90, -20, 5880, 5999);
			WriteTile("W020N40.DEM", 40, -20, 0, 0);
			BuildAndCheck(41, 10, 39.996, 11);
		}

		[Fact]
		public void ABoxEdgeOnATileBorderTakesItsCellsFromTheTileThatHoldsThem()
		{
			// east edge on the border: its column is column 0 of the tile to the east
			WriteTile("W060S10.DEM", -10, -60, 240, 360);
			WriteTile("W020S10.DEM", -10, -20, 240, 360);
			BuildAndCheck(-12, -21, -13, -20);

			// south edge on the border: its row is row 0 of the tile below
			WriteTile("W020N90.DEM", 90, -20, 5880, 5999);
			WriteTile("W020N40.DEM", 40, -20, 0, 0);
			BuildAndCheck(41, 10, 40, 11);

			// no tile holds the row at 60 S: the box is refused, nothing is written
			string file = Path.Combine(dir, "south.pdb");
			Assert.ThrowsAny<Exception>(() => new SoaringPilotTerrainGenerator { DEMFilePath = dir }.BuildSPTerrainDB(file, -59, -31, -60, -30));
			Assert.False(File.Exists(file));
		}

		[Fact]
		public void CutsABoxAcrossFourTiles()
		{
			WriteTile("W020N90.DEM", 90, -20, 5970, 5999);
			WriteTile("E020N90.DEM", 90, 20, 5970, 5999);
			WriteTile("W020N40.DEM", 40, -20, 0, 30);
			WriteTile("E020N40.DEM", 40, 20, 0, 30);
			BuildAndCheck(40.25, 19.5, 39.75, 20.5);
		}

		[Fact]
		public void OutputSizeAndBoundsChecks()
		{
			SoaringPilotTerrainGenerator generator = new SoaringPilotTerrainGenerator();
			// 121 x 121 cells of two bytes
			Assert.Equal(28, generator.CalcOutputSize(50, 8, 49, 9));

			generator.DEMFilePath = dir;
			File.WriteAllBytes(Path.Combine(dir, "W060N90.DEM"), new byte[0]);
			string file = Path.Combine(dir, "out.pdb");
			Assert.Contains("Latitude", Assert.ThrowsAny<Exception>(() => generator.BuildSPTerrainDB(file, 49, 8, 49, 9)).Message);
			Assert.Contains("Longitude", Assert.ThrowsAny<Exception>(() => generator.BuildSPTerrainDB(file, 50, 9, 49, 9)).Message);
			Assert.Contains("too large", Assert.ThrowsAny<Exception>(() => generator.BuildSPTerrainDB(file, 89, -25, 88, 25)).Message);
		}
	}
}
