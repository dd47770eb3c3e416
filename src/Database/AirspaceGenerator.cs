/*
 * Builds a per-country binary airspace file from tab-separated DAFIF text files. GenDatabase
 * clears the shared airspace table and fills it first from the controlled-airspace boundary files,
 * then from the special-use airspace files, and then serialises it. Each reader pass works in
 * three steps: it collects the ids that belong to the country, creates an Airspace for each
 * accepted parameter record, and then appends boundary segments to those Airspace objects. The
 * static WriteDatabase and AppendDatabase write or extend a file from a list the caller supplies.
 * Every writer emits a header of marker character, revision string and record count, then uses
 * WriteList for the records.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Windows.Forms;

using SoaringDotNET.Data;
using Country = SoaringDotNET.Data.DafifCountry;

namespace SoaringDotNET.Database
{
    public class AirspaceGenerator
    {
        /// <summary>
        /// Alternative marker character; only MAGIC_AIRSPACE_NUMBER below is written by the code in
        /// this class.
        /// </summary>
        public static char MAGIC_AIRSPACE_NUMBER_V1 = '"';
        /// <summary>
        /// Written as the first item of every file produced here; BinaryWriter encodes it in UTF-8
        /// by default, so it takes one byte, which AppendDatabase skips with ReadByte.
        /// </summary>
        public static char MAGIC_AIRSPACE_NUMBER = '#';

        /// <summary>
        /// Maps airspace id to Airspace and is shared by both reader passes and the instance
        /// writer; Hashtable.Add rejects a duplicate id, so ids must be unique across boundary and
        /// special-use data.
        /// </summary>
        private Hashtable airspace;
        /// <summary>
        /// Fixed '.' decimal separator, so a value such as "51.5" parses the same under any current
        /// culture.
        /// </summary>
        private NumberFormatInfo ni;

        public AirspaceGenerator()
        {
            airspace = new Hashtable(1000);

            ni = new NumberFormatInfo();
            ni.NumberDecimalSeparator = ".";
        }

        /// <summary>
        /// Call order matters: the table is cleared, boundaries are read, special-use areas are
        /// read, and only then is the file written, so one instance can be reused for several
        /// countries.
        /// </summary>
        public void GenDatabase(string path, Country country, DateTime validTo, string destPath)
        {
            airspace.Clear();
            ReadAirspace(path, country);
            ReadSUA(path, country);

            // Write to database
            WriteDatabase(AppContents.CountryFromDafif(country.code), validTo, destPath);
        }

        /// <summary>
        /// Writes a complete file from a caller-built list and replaces any existing file of the
        /// same name, because FileMode.Create truncates it.
        /// </summary>
        public static void WriteDatabase(Country country, ArrayList space, DateTime validTo, 
            string destPath)
        {
            // The file name is the country name with an .sdn extension, joined to destPath with a
            // backslash.
            string fname = string.Format("{0}\\{1}.sdn", destPath, country.name);
            using (BinaryWriter writer = new BinaryWriter(new FileStream(fname, FileMode.Create,
                FileAccess.Write)))
            {
                writer.Write(MAGIC_AIRSPACE_NUMBER); // magic
                // Revision string is two-digit day, two-digit month, four-digit year, then the
                // country code; day 5 and month 3 give a leading "0503" before the year and code.
                writer.Write(string.Format("{0:00}{1:00}{2:0000}{3}",
                    validTo.Day, validTo.Month, validTo.Year, country.code)); // revision date & ICAO
                // The count is written before the records so a reader knows how many records
                // follow.
                writer.Write(space.Count);

                WriteList(writer, space);
            }
        }

        /// <summary>
        /// Adds records to an existing file or creates a new one; when the file exists, the stored
        /// revision is kept and validTo is not used.
        /// </summary>
        public static void AppendDatabase(Country country, ArrayList space, DateTime validTo,
            string destPath)
        {
            bool exist = false;
            int num;
            string revision;
            string fname = string.Format("{0}\\{1}.sdn", destPath, country.name);
            if (File.Exists(fname))
            {
                exist = true;
            }

            // One stream serves both reading the old header and writing, so the header can be
            // rewritten in place and new records appended.
            FileStream stream = new FileStream(fname, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            BinaryWriter writer = new BinaryWriter(stream);

            try
            {
                num = space.Count;
                revision = string.Format("{0:00}{1:00}{2:0000}{3}",
                        validTo.Day, validTo.Month, validTo.Year, country.code);

                // For an existing file, the old record count is added to the new one; for example,
                // 40 stored plus 12 new gives 52.
                if (exist)
                {
                    BinaryReader reader = new BinaryReader(stream);
                    // Skips the one-byte marker, which is rewritten unchanged below.
                    reader.ReadByte(); // magic
                    revision = reader.ReadString();
                    num += reader.ReadInt32();
                } 

                // Write to file
                writer.Seek(0, SeekOrigin.Begin);
                // Rewriting the same revision string keeps the header length the same, so the
                // records that follow the header are not overwritten.
                writer.Write(MAGIC_AIRSPACE_NUMBER); // magic
                writer.Write(revision); // revision date & ICAO
                writer.Write(num);

                // New records go after every existing record; for a new file this is straight
                // after the header just written.
                writer.Seek(0, SeekOrigin.End);
                WriteList(writer, space);
            }
            finally
            {
                if (writer != null)
                    writer.Dispose();
            }
            stream.Close();
        }

        /// <summary>
        /// Fills the airspace table from the boundary files in three passes: country membership,
        /// parameters, then segments. Any exception, including a missing file, a short line or a
        /// bad number, is shown in a message box and then rethrown to the caller.
        /// </summary>
        private void ReadAirspace(string path, Country country)
        {
            string fname, line;
            int typeNo;
            string[] vals;
            Airspace area = null;
            AirspaceSegment point;
            
            // A record passes the filter in the parameter pass only if its field 13 contains 'L'
            // or 'B'.
            char[] L = { 'L', 'B' };
            // Splits on runs of spaces or tabs; element 0 is the first token, so "118.5 121.0"
            // yields "118.5".
            Regex cleanupRe = new Regex(@"[ \t]+");
            // Used as a set of ids: only the keys matter, and the values are null.
            Hashtable keys = new Hashtable();

            try
            {
                // Country border
                fname = path + "\\bdry\\bdry_ctry.txt";
                // Each file is looked for first in a bdry subfolder and then directly under path.
                if (!File.Exists(fname))
                {
                    // Cannot find bdry_ctry.txt, so let's try in root folder
                    fname = path + "\\bdry_ctry.txt";
                    if (!File.Exists(fname))
                    {
                        // Throw an exception, since we have tried both locations
                        throw new Exception(string.Format(
                            "Invalid path for DAFIF files ({0})!\n" +
                            "Cannot find file bdry_ctry.txt", path));
                    }
                }

                using (StreamReader sr = new StreamReader(fname))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        vals = line.Split('\t');
                        // Field 2 holds the code checked against the country's keys and field 0
                        // holds the id; an id listed under several codes of the country is added
                        // only once, because Hashtable.Add would throw on a repeat.
                        if (country.keys.ContainsKey(vals[2]) && !keys.ContainsKey(vals[0]))
                        {
                            keys.Add(vals[0], null);
                        }
                    }
                }

                // Boundary parameters
                fname = path + "\\bdry\\bdry_par.txt";
                if (!File.Exists(fname))
                {
                    // Cannot find bdry_par.txt, so let's try in root folder
                    fname = path + "\\bdry_par.txt";
                    if (!File.Exists(fname))
                    {
                        // Throw an exception, since we have tried both locations
                        throw new Exception(string.Format(
                            "Invalid path for DAFIF files ({0})!\n" +
                            "Cannot find file bdry_par.txt", path));
                    }
                }

                using (StreamReader sr = new StreamReader(fname))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        vals = line.Split('\t');
                        if (keys.ContainsKey(vals[0]))
                        {
                            // int.Parse throws on a non-numeric type field, which sends control to
                            // the catch block.
                            typeNo = int.Parse(vals[1]);

                            // Only types 6, 7, 10 and 11 create an Airspace; other types leave
                            // their id in keys with no table entry, and the segment pass skips it.
                            switch (typeNo)
                            {
                                case 6: // Control Area
                                case 7: // Control Zone
                                case 10: // Oceanic CTAs
                                case 11: // Terminal Control Areas
                                    // A record is kept only if field 13 contains 'L' or 'B' and
                                    // its name is longer than two characters.
                                    if ((vals[13].IndexOfAny(L) != -1) && (vals[2].Length > 2))
                                    {
                                        switch (vals[10])
                                        {
                                            case "A": area = new Airspace(AirspaceClasses.A); break;
                                            case "B": area = new Airspace(AirspaceClasses.B); break;
                                            case "C": area = new Airspace(AirspaceClasses.C); break;
                                            case "D": area = new Airspace(AirspaceClasses.D); break;
                                            case "E": area = new Airspace(AirspaceClasses.E); break;
                                            case "F": area = new Airspace(AirspaceClasses.F); break;
                                            case "G": area = new Airspace(AirspaceClasses.G); break;
                                            // An unknown class letter skips the record through
                                            // continue, so no Airspace is created for that id.
                                            default:
                                                continue;
                                        }

                                        area.id = vals[0];
                                        area.name = vals[2];
                                        // Leading zeros are removed, so "05000" becomes "5000"; a
                                        // field of only zeros becomes an empty string.
                                        area.lowerBound = vals[15].TrimStart('0');
                                        area.upperBound = vals[14].TrimStart('0');
                                        area.radioFrequency = cleanupRe.Split(vals[8])[0];
                                        area.remark = vals[12];
                                        area.commName = vals[7];

                                        if ((typeNo == 6) || (typeNo == 10))
                                        {
                                            area.airspaceType = AirspaceTypes.ControlArea;
                                        } else if (typeNo == 7)
                                        {
                                            // Only for the UK, a control zone whose name contains
                                            // "MATZ" is typed as military aerodrome traffic.
                                            if ((country.code == "UK") && (area.name.IndexOf("MATZ") != -1))
                                                area.airspaceType = AirspaceTypes.MilitaryAerodromeTraffic;
                                            else area.airspaceType = AirspaceTypes.ControlZone;
                                        } else if (typeNo == 11)
                                        {
                                            area.airspaceType = AirspaceTypes.TerminalControlArea;
                                        }

                                        // Add throws if the id is already present, for example
                                        // when it is repeated in this file.
                                        airspace.Add(vals[0], area);
                                    }
                                    break;
                            }
                        }
                    }
                }

                // Get the boundaries
                fname = path + "\\bdry\\bdry.txt";
                if (!File.Exists(fname))
                {
                    // Cannot find bdry.txt, so let's try in root folder
                    fname = path + "\\bdry.txt";
                    if (!File.Exists(fname))
                    {
                        // Throw an exception, since we have tried both locations
                        throw new Exception(string.Format(
                            "Invalid path for DAFIF files ({0})!\n" +
                            "Cannot find file bdry.txt", path));
                    }
                }

                // curKey caches the current id, so consecutive lines for the same id reuse the
                // looked-up Airspace without a new Hashtable lookup.
                string curKey = "";
                using (StreamReader sr = new StreamReader(fname))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        vals = line.Split('\t');
                        if (keys.ContainsKey(vals[0]))
                        {
                            // A lookup happens only when the id changes; an id with no table entry
                            // yields null.
                            if (vals[0] != curKey)
                            {
                                curKey = vals[0];
                                area = (Airspace)airspace[curKey];
                            }
                            // Skips segments of ids that the parameter pass did not turn into an
                            // Airspace.
                            if (area == null)
                                continue;

                            point = new AirspaceSegment();

                            // Field 5 selects the segment shape. Lines use the from and to
                            // coordinates; circles use a centre and radius; arcs use all of them.
                            // Any other code leaves the type unset, and the segment is still
                            // appended with default fields.
                            switch (vals[5])
                            {
                                case "H": // Line
                                case "G":
                                case "B":
                                    point.type = AirspaceSegmentTypes.Line;
                                    // Degrees are multiplied by 360000, which gives hundredths of
                                    // an arc-second, truncated to int, and latitude is negated;
                                    // for example, 51.5 becomes -18540000. An empty field counts
                                    // as 0.
                                    point.latFrom = (int)(-double.Parse(
                                        vals[8].Length > 0 ? vals[8] : "0", ni) * 360000.0);
                                    point.lonFrom = (int)(double.Parse(
                                        vals[10].Length > 0 ? vals[10] : "0", ni) * 360000.0);
                                    point.latTo = (int)(-double.Parse(
                                        vals[12].Length > 0 ? vals[12] : "0", ni) * 360000.0);
                                    point.lonTo = (int)(double.Parse(
                                        vals[14].Length > 0 ? vals[14] : "0", ni) * 360000);
                                    break;

                                case "C": // Circle 
                                    point.type = AirspaceSegmentTypes.Circle;
                                    point.latCenter = (int)(-double.Parse(
                                        vals[16].Length > 0 ? vals[16] : "0", ni) * 360000.0);
                                    point.lonCenter = (int)(double.Parse(
                                        vals[18].Length > 0 ? vals[18] : "0", ni) * 360000.0);
                                    // The radius is kept as the parsed float, with no scaling.
                                    point.radius = float.Parse(
                                        vals[19].Length > 0 ? vals[19] : "0", ni);
                                    break;

                                case "L":
                                case "R": // Arc
                                    // 'L' gives a counter-clockwise arc and 'R' a clockwise one.
                                    if (vals[5] == "L")
                                        point.type = AirspaceSegmentTypes.ArcCounterClock;
                                    else point.type = AirspaceSegmentTypes.ArcClock;
                                    point.latFrom = (int)(-double.Parse(
                                        vals[8].Length > 0 ? vals[8] : "0", ni) * 360000.0);
                                    point.lonFrom = (int)(double.Parse(
                                        vals[10].Length > 0 ? vals[10] : "0", ni) * 360000.0);
                                    point.latTo = (int)(-double.Parse(
                                        vals[12].Length > 0 ? vals[12] : "0", ni) * 360000.0);
                                    point.lonTo = (int)(double.Parse(
                                        vals[14].Length > 0 ? vals[14] : "0", ni) * 360000.0);
                                    point.latCenter = (int)(-double.Parse(
                                        vals[16].Length > 0 ? vals[16] : "0", ni) * 360000.0);
                                    point.lonCenter = (int)(double.Parse(
                                        vals[18].Length > 0 ? vals[18] : "0", ni) * 360000.0);
                                    point.radius = float.Parse(
                                        vals[19].Length > 0 ? vals[19] : "0", ni);
                                    break;
                            }

                            // Segments are appended in file order, so the boundary keeps the order
                            // of lines in bdry.txt.
                            area.points.Add(point);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The details go to the user before the exception is rethrown, so GenDatabase
                // stops and nothing is written.
                MessageBox.Show(
                    "Error occured while reading airspace boundary\n\n"
                    + ex.Message + "\n\n" + ex.StackTrace, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw;
            }
        }

        /// <summary>
        /// Same three-pass scheme as ReadAirspace, applied to the special-use files. Here an id is
        /// the concatenation of fields 0 and 1, and the country code sits in field 3.
        /// </summary>
        private void ReadSUA(string path, Country country)
        {
            string fname, line;
            string[] vals;
            Airspace area = null;
            AirspaceSegment point;

            char[] L = { 'L', 'B' };
            Regex cleanupRe = new Regex(@"[ \t]+");
            // Holds the concatenated ids of the country's special-use areas.
            Hashtable keys = new Hashtable();

            try
            {
                // Country border
                fname = path + "\\suas\\suas_ctry.txt";
                // Each file is looked for first in a suas subfolder and then directly under path.
                if (!File.Exists(fname))
                {
                    // Cannot find suas_ctry.txt, so let's try in root folder
                    fname = path + "\\suas_ctry.txt";
                    if (!File.Exists(fname))
                    {
                        // Throw an exception, since we have tried both locations
                        throw new Exception(string.Format(
                            "Invalid path for DAFIF files ({0})!\n" +
                            "Cannot find file suas_ctry.txt", path));
                    }
                }

                using (StreamReader sr = new StreamReader(fname))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        vals = line.Split('\t');
                        // As in the boundary pass, a sector listed under several codes of the
                        // country is kept only once.
                        if (country.keys.ContainsKey(vals[3]) && !keys.ContainsKey(vals[0] + vals[1]))
                        {
                            keys.Add(vals[0] + vals[1], null);
                        }
                    }
                }

                // Boundary parameters
                fname = path + "\\suas\\suas_par.txt";
                if (!File.Exists(fname))
                {
                    // Cannot find suas_par.txt, so let's try in root folder
                    fname = path + "\\suas_par.txt";
                    if (!File.Exists(fname))
                    {
                        // Throw an exception, since we have tried both locations
                        throw new Exception(string.Format(
                            "Invalid path for DAFIF files ({0})!\n" +
                            "Cannot find file suas_par.txt", path));
                    }
                }

                using (StreamReader sr = new StreamReader(fname))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        vals = line.Split('\t');
                        // The key is built the same way as in the membership pass, so lookups
                        // match.
                        string key = vals[0] + vals[1];
                        if (keys.ContainsKey(key))
                        {
                            // Only records whose field 11 contains 'L' or 'B' are kept.
                            if (vals[11].IndexOfAny(L) != -1)
                            {
                                // Field 2 selects the area type; any other letter skips the record
                                // through continue, so no Airspace is created for it. No class is
                                // passed to the constructor here.
                                switch (vals[2])
                                {
                                    case "D": // Danger
                                        area = new Airspace();
                                        area.airspaceType = AirspaceTypes.Danger;
                                        break;
                                    case "R": // Restricted
                                        area = new Airspace();
                                        area.airspaceType = AirspaceTypes.Restricted;
                                        break;
                                    case "P": // Prohibited
                                        area = new Airspace();
                                        area.airspaceType = AirspaceTypes.Prohibited;
                                        break;
                                    case "M": // Military
                                        area = new Airspace();
                                        area.airspaceType = AirspaceTypes.Military;
                                        break;
                                    case "T": // Temporary
                                        area = new Airspace();
                                        area.airspaceType = AirspaceTypes.Temporary;
                                        break;
                                    case "W": // Warning
                                        area = new Airspace();
                                        area.airspaceType = AirspaceTypes.Warning;
                                        break;
                                    case "A": // Alert
                                        area = new Airspace();
                                        area.airspaceType = AirspaceTypes.Alert;
                                        break;
                                    default:
                                        continue;
                                }

                                // Stores the concatenated key as the id, which is also the table
                                // key used by the segment pass.
                                area.id = vals[0] + vals[1];
                                area.name = vals[3];
                                // Leading zeros are removed, as for boundaries; an all-zero value
                                // becomes an empty string.
                                area.lowerBound = vals[13].TrimStart('0');
                                area.upperBound = vals[12].TrimStart('0');
                                area.remark = vals[14];
                                area.radioFrequency = cleanupRe.Split(vals[9])[0];
                                area.commName = vals[8];

                                // The id must not match one already added by ReadAirspace or an
                                // earlier line, or Add throws.
                                airspace.Add(area.id, area);
                            }
                        }
                    }
                }

                // Get the boundaries
                fname = path + "\\suas\\suas.txt";
                if (!File.Exists(fname))
                {
                    // Cannot find suas.txt, so let's try in root folder
                    fname = path + "\\suas.txt";
                    if (!File.Exists(fname))
                    {
                        // Throw an exception, since we have tried both locations
                        throw new Exception(string.Format(
                            "Invalid path for DAFIF files ({0})!\n" +
                            "Cannot find file suas.txt", path));
                    }
                }

                // Each pass starts from an empty current key, so the first matching line always
                // triggers a lookup.
                string curKey = "";
                using (StreamReader sr = new StreamReader(fname))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        vals = line.Split('\t');

                        string key = vals[0] + vals[1];
                        if (keys.ContainsKey(key))
                        {
                            // The area is looked up again only when the key changes from the
                            // previous matching line.
                            if (key != curKey)
                            {
                                curKey = key;
                                area = (Airspace)airspace[curKey];
                            }

                            // Skips segments whose id was not turned into an Airspace in the
                            // parameter pass.
                            if (area == null)
                                continue;

                            point = new AirspaceSegment();

                            // In these files the shape code is in field 6 and every coordinate
                            // field sits one position later than in bdry.txt.
                            switch (vals[6])
                            {
                                case "H": // Line
                                case "G":
                                case "B":
                                    point.type = AirspaceSegmentTypes.Line;
                                    // Same conversion as for boundaries: degrees times 360000,
                                    // truncated, with latitude negated and an empty field read as
                                    // 0.
                                    point.latFrom = (int)(-double.Parse(
                                        vals[9].Length > 0 ? vals[9] : "0", ni) * 360000.0);
                                    point.lonFrom = (int)(double.Parse(
                                        vals[11].Length > 0 ? vals[11] : "0", ni) * 360000.0);
                                    point.latTo = (int)(-double.Parse(
                                        vals[13].Length > 0 ? vals[13] : "0", ni) * 360000.0);
                                    point.lonTo = (int)(double.Parse(
                                        vals[15].Length > 0 ? vals[15] : "0", ni) * 360000);
                                    break;

                                case "C": // Circle 
                                    point.type = AirspaceSegmentTypes.Circle;
                                    point.latCenter = (int)(-double.Parse(
                                        vals[17].Length > 0 ? vals[17] : "0", ni) * 360000.0);
                                    point.lonCenter = (int)(double.Parse(
                                        vals[19].Length > 0 ? vals[19] : "0", ni) * 360000.0);
                                    // Radius taken from field 20 as parsed, with no scaling.
                                    point.radius = float.Parse(
                                        vals[20].Length > 0 ? vals[20] : "0", ni);
                                    break;

                                case "R":
                                case "L": // Arc
                                    // 'L' gives a counter-clockwise arc; 'R' gives a clockwise
                                    // one.
                                    if (vals[6] == "L")
                                        point.type = AirspaceSegmentTypes.ArcCounterClock;
                                    else point.type = AirspaceSegmentTypes.ArcClock;
                                    point.latFrom = (int)(-double.Parse(
                                        vals[9].Length > 0 ? vals[9] : "0", ni) * 360000.0);
                                    point.lonFrom = (int)(double.Parse(
                                        vals[11].Length > 0 ? vals[11] : "0", ni) * 360000.0);
                                    point.latTo = (int)(-double.Parse(
                                        vals[13].Length > 0 ? vals[13] : "0", ni) * 360000.0);
                                    point.lonTo = (int)(double.Parse(
                                        vals[15].Length > 0 ? vals[15] : "0", ni) * 360000);
                                    point.latCenter = (int)(-double.Parse(
                                        vals[17].Length > 0 ? vals[17] : "0", ni) * 360000.0);
                                    point.lonCenter = (int)(double.Parse(
                                        vals[19].Length > 0 ? vals[19] : "0", ni) * 360000.0);
                                    point.radius = float.Parse(
                                        vals[20].Length > 0 ? vals[20] : "0", ni);
                                    break;
                            }

                            // Segments keep the order of their lines in suas.txt.
                            area.points.Add(point);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is reported and rethrown, so GenDatabase does not reach the write
                // step.
                MessageBox.Show(
                    "Error occured while reading airspace\n\n"
                    + ex.Message + "\n\n" + ex.StackTrace, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw;
            }
        }

        /// <summary>
        /// Writes the filled table with the same header and record layout as the static
        /// WriteDatabase and replaces any existing file.
        /// </summary>
        private void WriteDatabase(Country country, DateTime validTo, string destPath)
        {
            string fname = string.Format("{0}\\{1}.sdn", destPath, country.name);
            using (BinaryWriter writer = new BinaryWriter(new FileStream(fname, FileMode.Create,
                FileAccess.Write)))
            {
                writer.Write(MAGIC_AIRSPACE_NUMBER); // magic
                writer.Write(string.Format("{0:00}{1:00}{2:0000}{3}",
                    validTo.Day, validTo.Month, validTo.Year, country.code)); // revision date & ICAO
                // The count comes from the table, so it matches the number of records WriteList
                // writes from its Values.
                writer.Write(airspace.Count);

                // Records follow the Hashtable's enumeration order, which need not match file or
                // insertion order.
                WriteList(writer, new ArrayList(airspace.Values));
            }
        }

        /// <summary>
        /// Writes each Airspace as length-prefixed strings and char-encoded enums, then a segment
        /// count and the segments; readers must use the same field order.
        /// </summary>
        private static void WriteList(BinaryWriter writer, ArrayList space)
        {
            foreach (Airspace a in space)
            {
                writer.Write(a.id);
                writer.Write(a.name);
                // The class and type enums are cast to char, so each is written as an encoded
                // character, not as an int.
                writer.Write((char)a.airspaceClass);
                writer.Write((char)a.airspaceType);
                // Normalises altitude wording: "AMSL" becomes "ALT", and "GND" and "SURFACE"
                // become "SFC", so "5000 AMSL" is written as "5000 ALT".
                writer.Write(a.lowerBound.Replace("AMSL", "ALT").Replace("GND", "SFC").Replace("SURFACE", "SFC"));
                writer.Write(a.upperBound.Replace("AMSL", "ALT").Replace("GND", "SFC").Replace("SURFACE", "SFC"));
                writer.Write(a.remark);
                writer.Write(a.commName);
                writer.Write(a.radioFrequency);

                // The segment count comes before the segments, so each record's length is known in
                // advance.
                writer.Write(a.points.Count);
                foreach (AirspaceSegment s in a.points)
                {
                    // Each segment writes the same seven values whatever its type; fields a shape
                    // does not use keep their default values.
                    writer.Write((char)s.type);
                    writer.Write(s.latFrom);
                    writer.Write(s.lonFrom);
                    writer.Write(s.latTo);
                    writer.Write(s.lonTo);
                    writer.Write(s.latCenter);
                    writer.Write(s.lonCenter);
                    writer.Write(s.radius);
                }
            }
        }
    }
}
