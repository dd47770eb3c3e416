/*
 * Cuts a latitude/longitude box out of a grid of elevation tiles and writes it as a PDB database
 * with one record per terrain row. Each tile file is named by its top-left corner and covers 50
 * degrees of latitude by 40 of longitude. It holds 120 samples per degree, stored as big-endian
 * 16-bit values in rows of 4800 samples. BuildSPTerrainDB finds the tiles under the box corners
 * with FindDEMSector, which reads each tile name through GetLatLonFromFileName. It then writes the
 * PDB header, a record list, a 12-byte terrain header and the rows, stitching up to four tiles
 * together. DEMFilePath must name the tile directory before a build, and CalcOutputSize estimates
 * the result in kilobytes.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using SoaringDotNET.FileFormats;

namespace SoaringDotNET.Database
{
    public class SoaringPilotTerrainGenerator
    {
        #region "Type Declarations"

        /// <summary>
        /// Layout of the tiles a box spans; BuildSPTerrainDB picks it from the index gap between
        /// the bottom-right and top-left tiles.
        /// </summary>
        private enum SectorRegions
        {
            OneSector=0,
            TwoSectorsVertial=1,
            TwoSectorsHorizontal=2,
            FourSectors=3
        }

        #endregion

        #region Constants

        /// <summary>
        /// Thirty arc seconds, so there are 120 samples per degree of latitude or longitude.
        /// </summary>
        private const double SampleStep = 1.0 / 120;
        /// <summary>
        /// Size of record 0: two floats for the top-left corner and two ushorts for the row and
        /// column counts, 4+4+2+2 bytes.
        /// </summary>
        private const int TerHeaderLen = 12;
        /// <summary>
        /// Samples per tile row: 40 degrees of longitude times 120.
        /// </summary>
        private const int TerLineSize = 1200 * 4;
        /// <summary>
        /// Each sample takes two bytes, so one tile row is 9600 bytes.
        /// </summary>
        private const int TerLineSizeInBytes = TerLineSize * 2;
        #endregion 

        #region "Class Variables"

        string inputPath = "";
        /// <summary>
        /// Three rows of nine tiles, ordered west to east and then north to south. The tile east of
        /// index i is i+1 and the one south is i+9, and BuildSPTerrainDB relies on this order.
        /// </summary>
        string[] DEMNames=new string[]
        {"W180N90.DEM","W140N90.DEM","W100N90.DEM","W060N90.DEM","W020N90.DEM",
	"E020N90.DEM","E060N90.DEM","E100N90.DEM","E140N90.DEM",
	"W180N40.DEM","W140N40.DEM","W100N40.DEM","W060N40.DEM","W020N40.DEM",
	"E020N40.DEM","E060N40.DEM","E100N40.DEM","E140N40.DEM",
	"W180S10.DEM","W140S10.DEM","W100S10.DEM","W060S10.DEM","W020S10.DEM",
	"E020S10.DEM","E060S10.DEM","E100S10.DEM","E140S10.DEM"};

        #endregion "Class Variables"

        public SoaringPilotTerrainGenerator()
        {
            FindDEMSector(49.0, 9.0);
        }

        /// <summary>
        /// Estimates the size of the box's terrain rows in kilobytes, at two bytes per sample with
        /// both edges counted. A 1 by 1 degree box has 121 by 121 samples, giving 14641*2 = 29282
        /// bytes, and 29282/1024 = 28 by integer division. PDB and terrain headers are not counted.
        /// </summary>
        public int CalcOutputSize(double topLat,
                        double leftLon,
                        double bottomLat,
                        double rightLon)
        {
            int imgYSize = (int)(Math.Abs(topLat - bottomLat) / SampleStep) + 1;
            int imgXSize = (int)(Math.Abs(leftLon - rightLon) / SampleStep) + 1;

            int size = imgXSize * imgYSize * 16 / 8 / 1024;
            return size;
        }

        /// <summary>
        /// Writes the box's terrain to fileName, or to SoaringPilot_terrain_db.pdb when fileName is
        /// null or empty. Throws if the box is inverted or empty, if its top-left or bottom-right
        /// corner lies outside every tile, or if the tile layout is not one of the four handled.
        /// Tiles are opened from DEMFilePath.
        /// </summary>
        public void BuildSPTerrainDB(string fileName,double topLat,
                            double leftLon,
                            double bottomLat,
                            double rightLon)
        {
            SectorRegions region=SectorRegions.OneSector;
            int topLeftIndex, bottomRightIndex, topRightIndex, bottomLeftIndex;
            double TopSectorLat = 0, LeftSectorLon = 0;
            double sectorBottom = 0, sectorRight = 0;
            ushort imgYSize, imgXSize,imgOrigYSize;
            short  yStartOffsetInFile=0, xStartOffsetInFile=0;       
            int row;
            int yStartFile, yBufStart;
            int xStartFile, xBufStart, xFileIter, xBufIter;
            System.IO.BinaryReader[] sectors = new System.IO.BinaryReader[4];
            string[] sectorNames=new string[4];
            PDBFile pdbout=null;
            byte[] sectorData1 = new byte[TerLineSizeInBytes];
            byte[] sectorData2 = new byte[TerLineSizeInBytes];
            short []source = new short[TerLineSize];
            string dbName = "SoaringPilot_terrain_db";

            try
            {
                if (fileName == null || fileName.Length == 0)
                {
                    fileName =dbName + ".pdb";
                }

                // Both checks run before any file is opened, so a bad box leaves nothing behind.
                if (bottomLat >= topLat)
                    throw new Exception(
                        "Latitude out-of-bounds\n"+
                        "Input lower lat greater than or equal to upper lat");
                if (rightLon <= leftLon)
                    throw new Exception(
                        "Longitude out-of-bounds\n"+
                        "Input lower lon less than or equal to upper lon");

                // Corners are looked up individually so the spanned tiles can be told apart by
                // index difference. FindDEMSector returns -1 for a point outside every tile, and
                // such a box is refused.
                topLeftIndex = FindDEMSector(topLat, leftLon);
                bottomRightIndex = FindDEMSector(bottomLat, rightLon);
                topRightIndex = FindDEMSector(topLat, rightLon);
                bottomLeftIndex = FindDEMSector(bottomLat, leftLon);
                if (topLeftIndex == -1 || bottomRightIndex == -1)
                    throw new Exception("Requested area is outside the DEM files!");

                // The top-left tile is always opened, and its corner is the origin for every
                // offset below.
                sectorNames[0]=DEMNames[topLeftIndex];
                sectors[0] = new BinaryReader(new FileStream(inputPath + "\\" + sectorNames[0], 
                    FileMode.Open,FileAccess.Read));

                // The index gap gives the layout: 0 is the same tile, 1 the east neighbour, 9 the
                // tile below and 10 the tile below and east, which needs all four corner tiles.
                // sectors[1] is therefore the east tile in the horizontal case and the lower tile
                // in the vertical case.
                switch (bottomRightIndex - topLeftIndex)
                {
                    case 0:
                        region = SectorRegions.OneSector;
                        break;
                    case 1:
                        region = SectorRegions.TwoSectorsHorizontal;
                        sectorNames[1] = DEMNames[bottomRightIndex];
                        sectors[1] = new BinaryReader(new FileStream(inputPath + "\\" + sectorNames[1],
                            FileMode.Open, FileAccess.Read));
                        break;
                    
                    case 9:
                        region = SectorRegions.TwoSectorsVertial;
                        sectorNames[1] = DEMNames[bottomRightIndex];
                        sectors[1] = new BinaryReader(new FileStream(inputPath + "\\" + sectorNames[1],
                            FileMode.Open, FileAccess.Read));
                        break;
                    case 10:
                        region = SectorRegions.FourSectors;
                        sectorNames[1] = DEMNames[topRightIndex];
                        sectorNames[2] = DEMNames[bottomLeftIndex];
                        sectorNames[3] = DEMNames[bottomRightIndex];
                        sectors[1] = new BinaryReader(new FileStream(inputPath + "\\" + sectorNames[1],
                            FileMode.Open, FileAccess.Read));
                        sectors[2] = new BinaryReader(new FileStream(inputPath + "\\" + sectorNames[2],
                            FileMode.Open, FileAccess.Read));
                        sectors[3] = new BinaryReader(new FileStream(inputPath + "\\" + sectorNames[3],
                            FileMode.Open, FileAccess.Read));
                        break;
                    default:
                        throw new Exception("Requested area is too large!");
                }

                           
                // Caclulate bounding box of top left sector
                GetLatLonFromFileName(sectorNames[0], out TopSectorLat, out LeftSectorLon);

                // sectorBottom and sectorRight are the far edges of the whole spanned area, at 50
                // degrees per tile downward and 40 per tile eastward.
                switch (region)
                {
                    default:
                    case SectorRegions.OneSector:
                        sectorBottom = TopSectorLat - 50.0;
                        sectorRight = LeftSectorLon + 40.0;
                        break;
                    case SectorRegions.TwoSectorsVertial:
                        sectorBottom = TopSectorLat - 100.0;
                        sectorRight = LeftSectorLon + 40.0;
                        break;
                    case SectorRegions.TwoSectorsHorizontal:
                        sectorBottom = TopSectorLat - 50.0;
                        sectorRight = LeftSectorLon + 80.0;
                        break;
                    case SectorRegions.FourSectors:
                        sectorBottom = TopSectorLat - 100.0;
                        sectorRight = LeftSectorLon + 80.0;
                        break;
                }

                // Row and column of topLat and leftLon inside the top-left tile. For a tile topped
                // at 90 and topLat 49, this gives 41*120 = 4920 rows to skip.
                yStartOffsetInFile = (short)Math.Abs((TopSectorLat - topLat) / SampleStep);
                xStartOffsetInFile = (short)Math.Abs((LeftSectorLon - leftLon) / SampleStep);

                // Output rows, both edge rows included, measured from the tile top with the
                // skipped rows taken off.
                imgYSize = (ushort)(Math.Abs((TopSectorLat - bottomLat) / SampleStep)-yStartOffsetInFile+1);
                // The record count is one more than the row count, because record 0 holds the
                // terrain header.
                imgOrigYSize = (ushort)(imgYSize + 1);

                // The output is created only after every tile reader has opened, so a missing tile
                // creates no file.
                pdbout = new PDBFile(new FileStream(fileName, FileMode.Create, FileAccess.Write));
                pdbout.header.fileName = dbName;
                pdbout.header.version = 10;
                pdbout.header.type = "STer";
                pdbout.header.creator = "Soar";
                pdbout.header.flags = 0;
                pdbout.header.uniqueID = 0;
                pdbout.header.numRecords = imgOrigYSize;

                pdbout.WriteHeader();

                // Output columns, counted the same way as imgYSize but from the left edge of the
                // top-left tile.
                imgXSize = (ushort)(Math.Abs((LeftSectorLon - rightLon) / SampleStep) - xStartOffsetInFile + 1);


                int lineSize = imgXSize*2;
                // Offset of record 0's data: the 78-byte PDB header, 8 bytes of list entry per
                // record, and the two padding bytes written after the list. Record 0 is the
                // 12-byte terrain header, and each later record is one row of imgXSize two-byte
                // samples. Offsets therefore step by TerHeaderLen once and by lineSize after that.
                int fileOffset = 78+imgOrigYSize*8+2;
                for (row = 0; row < imgOrigYSize; row++)
                {
                    pdbout.Write(fileOffset);
                    pdbout.Write(row);

                    if (row == 0)
                        fileOffset += TerHeaderLen;
                    else
                        fileOffset += lineSize;
                }

                // Two zero bytes between the record list and the data, already counted in
                // fileOffset.
                pdbout.Write((byte)0);
                pdbout.Write((byte)0);

                // The 12-byte terrain header that forms record 0.
                pdbout.Write((float)topLat);
                pdbout.Write((float)leftLon);
                pdbout.Write(imgYSize);
                pdbout.Write(imgXSize);


                // The streams have just been opened, so seeking from the current position skips
                // yStartOffsetInFile whole rows from the start. Only the top tiles are skipped,
                // because the box enters any lower tile at that tile's first row.
                sectors[0].BaseStream.Seek(yStartOffsetInFile * sectorData1.Length,SeekOrigin.Current);
                if (region == SectorRegions.TwoSectorsHorizontal ||
                    region == SectorRegions.FourSectors)
                    sectors[1].BaseStream.Seek(yStartOffsetInFile * sectorData1.Length, SeekOrigin.Current);

                if (region == SectorRegions.FourSectors ||
                    region == SectorRegions.TwoSectorsVertial)
                {
                    // Rows left in the top tiles from the start row down. A tile is 50 degrees, or
                    // 6000 rows, tall, so a start offset of 4920 leaves 1080 rows before reading
                    // moves to the lower tiles. yBufStart counts the rows wanted from the lower
                    // tiles, and the loop only tests whether it is positive.
                    yStartFile = (short)(Math.Abs((TopSectorLat - sectorBottom) / 2 / SampleStep) - yStartOffsetInFile);
                    yBufStart = (short)(Math.Abs((TopSectorLat - 50.0-bottomLat)/SampleStep) + 1);
                }
                else
                {
                    // With a single tile row, every output row comes from the top tiles, so this
                    // counter never runs out.
                    yStartFile = imgYSize;
                    yBufStart = 0;

                }

                if (region == SectorRegions.FourSectors ||
                    region == SectorRegions.TwoSectorsHorizontal)
                {
                    // Columns taken from the left tiles, 4800 minus the start column; xBufStart
                    // counts the columns taken from the right tiles. For leftLon 19 and rightLon
                    // 21 in a tile starting at -20: xStartOffsetInFile is 4680, xStartFile is 120,
                    // xBufStart is 121 and imgXSize is 241, the sum of the two.
                    xStartFile = (short)(Math.Abs((LeftSectorLon - sectorRight) / 2 / SampleStep) - xStartOffsetInFile);
                    xBufStart = (short)(Math.Abs((rightLon - (LeftSectorLon + 40.0)) / SampleStep) + 1);
                }
                else
                {
                    // With a single tile column, every output column comes from sectorData1.
                    xStartFile = imgXSize;
                    xBufStart = 0;
                }

                for (row = 0; row < imgYSize; row++)
                {
                    // Each pass reads one full tile row from each tile column in use. It reads the
                    // top tiles until yStartFile reaches zero, then the lower tiles in sequence.
                    // When there are two columns of tiles, the left tile fills sectorData1 and the
                    // right one fills sectorData2.
                    if (yStartFile > 0)
                    {
                        if (region == SectorRegions.OneSector || region == SectorRegions.TwoSectorsVertial)
                            sectors[0].Read(sectorData1, 0, sectorData1.Length);
                        else
                        {
                            sectors[0].Read(sectorData1, 0, sectorData1.Length);
                            sectors[1].Read(sectorData2, 0, sectorData2.Length);
                        }
                        yStartFile--;
                    }
                    else if (yBufStart > 0)
                    {
                        if (region == SectorRegions.TwoSectorsVertial)
                            sectors[1].Read(sectorData1, 0, sectorData1.Length);
                        else
                        {
                            sectors[2].Read(sectorData1, 0, sectorData1.Length	);
                            sectors[3].Read(sectorData2, 0, sectorData2.Length);
                        }
                    }

                    // Columns before xStartFile come from sectorData1, shifted by the start
                    // column; the rest come from sectorData2.
                    xBufIter = xStartFile;
                    for (xFileIter = 0; xFileIter < imgXSize; xFileIter++)
                    {
                        if (xBufIter > 0)
                        {
                            // Samples are big-endian, with the high byte first.
                            source[xFileIter] = (short)((sectorData1[xStartOffsetInFile * 2 + xFileIter * 2] << 8)
                                | ((sectorData1[xStartOffsetInFile * 2 + xFileIter * 2 + 1])));
                            xBufIter--;
                        }
                        else if (xBufStart > 0)
                        {
                            // xBufStart*2 - imgXSize*2 equals -xStartFile*2, so the index is the
                            // column within the right tile. In the example above, output column
                            // 120 reads bytes 0 and 1 of the right tile's row.
                            source[xFileIter] = (short)((sectorData2[xBufStart * 2 + xFileIter * 2 - imgXSize * 2] << 8)
                                     | ((sectorData2[xBufStart * 2 + xFileIter * 2 - imgXSize * 2 + 1])));
                        }
                    }
                    // One row record of imgXSize samples, in the order the record offsets were
                    // listed.
                    pdbout.Write(source,imgXSize);
                }
            }
            finally
            {
                // Runs on success and on failure alike; slots never opened are still null and are
                // skipped.
                foreach (BinaryReader sector in sectors)
                {
                    if (sector != null)
                        sector.Close();
                }
                if (pdbout != null)
                    pdbout.Close();
            }

        }

        /// <summary>
        /// Scans DEMNames in order and returns the index of the first tile containing the point, or
        /// -1. Each tile reaches 50 degrees down and 40 east from the corner in its name. For
        /// example, lat 49 and lon 9 fall in W020N90, index 4, since -20 &lt;= 9 &lt; 20 and 40
        /// &lt; 49 &lt;= 90.
        /// </summary>
        int FindDEMSector(double lat,double lon)
        {
            int i;
            double sectorLat, sectorLon, sectorBottom, sectorRight;
            int retVal = -1;

            for (i = 0; i < DEMNames.Length; i++)
            {
                GetLatLonFromFileName(DEMNames[i], out sectorLat, out sectorLon);
                sectorBottom=sectorLat-50;
                sectorRight=sectorLon + 40;

                // The top and left edges are inclusive, the bottom and right ones are not: a
                // point on a shared tile border is row or column 0 of the tile below or east.
                if (sectorLat >= lat && sectorBottom < lat &&
                    sectorLon <= lon && sectorRight > lon)
                {
                    retVal = i;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Reads the top-left corner from a tile name. The first letter and three digits give the
        /// longitude, negative for W, and the next letter and two digits give the latitude,
        /// negative for S. W020S10.DEM gives lat -10 and lon -20, and a name that does not match
        /// throws.
        /// </summary>
        void GetLatLonFromFileName(string fName,out double lat,out double lon)
        {
            string pattern = "([W|E])([0-9]{3})([N|S])([0-9]{2})\\.DEM";
            Regex exp = new Regex(pattern);

            Match m = exp.Match(fName);
            if (m.Success)
            {
                System.Text.RegularExpressions.GroupCollection groups = m.Groups;

                lat = double.Parse(groups[4].Value);
                if (groups[3].Value == "S")
                    lat = -lat;

                lon = double.Parse(groups[2].Value);
                if (groups[1].Value == "W")
                    lon = -lon;
            }
            else
            {
                throw new Exception(string.Format("Invalid filename format for DEM file {0}",fName));
            }
        }
        /// <summary>
        /// Specify the full path to the directory with the DEM file database
        /// </summary>
        public string DEMFilePath
        {
            get { return inputPath; }
            // Tile paths are built from this value, a backslash and the tile name, so the value
            // needs no trailing separator.
            set { inputPath = value; }
        }
    }

}
