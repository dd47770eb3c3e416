/*
 * Turns special-use-airspace files into lists of Airspace objects and back. The format-specific
 * parsing and writing are left to derived classes, which override the two virtual ArrayList
 * overloads; those throw here. The stream overloads feed or drain those lists. DetectSUAFileFormat
 * picks TNP or OpenAir from a file's first matching non-comment line. CheckImportOptions and
 * ParseAltitude are protected helpers for derived parsers: one applies import options to a parsed
 * Airspace and closes its outline, the other ensures altitude text names a reference.
 */
using System;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Text.RegularExpressions;
using System.IO;
using SoaringDotNET.GUI;
using SoaringDotNET.Data;

namespace SoaringDotNET.FileFormats
{
    public class SUAFileHandlerBase
    {
        public SUAFileHandlerBase()
        {

        }

        /// <summary>
        /// Each returned element is cast to String in the foreach, so a non-string element throws.
        /// The writer is neither flushed nor closed here, so the caller keeps ownership of it.
        /// </summary>
        public void WriteFile(ArrayList suas, StreamWriter file)
        {
            foreach (String line in WriteFile(suas))
                file.WriteLine(line);
        }

        /// <summary>
        /// The short overloads fill in defaults: class C, type Unknown, no name-prefix rule and no
        /// overwriting of class or type.
        /// </summary>
        public ArrayList ReadFile(StreamReader file)
        {
            return ReadFile(file, false, AirspaceClasses.C, false, SUATypes.Unknown, false);
        }

        public ArrayList ReadFile(StreamReader file, bool useMichaelMeier)
        {
            return ReadFile(file, useMichaelMeier, AirspaceClasses.C, false, SUATypes.Unknown, false);
        }

        public ArrayList ReadFile(StreamReader file, AirspaceClasses defaultClass)
        {
            return ReadFile(file, false, defaultClass, false, SUATypes.Unknown, false);
        }

        public ArrayList ReadFile(StreamReader file, bool useMichaelMeier, AirspaceClasses defaultClass, bool overwriteClass, SUATypes defaultType, bool overwriteType)
        {
            ArrayList lines = new ArrayList();
            String line;

            // ReadLine returns null only at end of stream, and blank lines are kept as empty
            // strings. Trimming and uppercasing here let derived parsers match keywords in one
            // case.
            while ((line = file.ReadLine()) != null)
                lines.Add(line.Trim().ToUpper());

            return ReadFile(lines, useMichaelMeier, defaultClass, overwriteClass, defaultType, overwriteType);
        }

        public virtual ArrayList ReadFile(ArrayList file, bool useMichaelMeier, AirspaceClasses defaultClass, bool overwriteClass, SUATypes defaultType, bool overwriteType)
        {
            throw new Exception("internal error: no overwritten ReadFile in SUAFileHandler");
        }

        public virtual ArrayList WriteFile(ArrayList suas)
        {
            throw new Exception("internal error: no overwritten WriteFile in SUAFileHandler");
        }

        /// <summary>
        /// Opens the path itself and closes the reader in finally, even when reading throws. A
        /// failure to open propagates, and a file with neither marker yields Unknown.
        /// </summary>
        public static SUAFileFormat DetectSUAFileFormat(String file)
        {
            SUAFileFormat fileType = SUAFileFormat.Unknown;
            StreamReader reader = null;
            String line;
            char[] filter = new char[] { '*', '"' };

            try
            {
                reader = new StreamReader(file);
                while ((line = reader.ReadLine()) != null)
                {
                    // A line is skipped if it contains * or " anywhere, not only at its start.
                    if (line.Trim().IndexOfAny(filter) < 0) //ignore comments as they could be somewhere TNP is found
                    {
                        // Matching is case-sensitive on the raw line, and TYPE= is tested first,
                        // so a line holding both markers counts as TNP; "AC D" gives OpenAir,
                        // while "ac d" matches nothing.
                        if (line.IndexOf("TYPE=") != -1)
                        {
                            fileType = SUAFileFormat.TNP;
                            break;
                        }

                        if (line.IndexOf("AC ") != -1)
                        {
                            fileType = SUAFileFormat.OpenAir;
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return fileType;
        }

        /// <summary>
        /// The name-prefix rule and the type overwrite exclude each other, but the class overwrite
        /// below still runs afterwards and beats a prefix-derived class. Requires a non-empty name
        /// (two characters for the F, H and S prefixes) and at least one segment in points.
        /// </summary>
        protected void CheckImportOptions(Airspace space, bool useMichaelMeier, AirspaceClasses defaultClass, bool overwriteClass, SUATypes defaultType, bool overwriteType)
        {
            //first check options which are mor specific & ignore more general options
            //e.g name prefix dependencies override general options
            if (useMichaelMeier)
            {
                // A name starting C or D sets that class, FX sets class F, HX sets class D, SX
                // sets type Soaring and TMZ sets type TMZ; F, H or S without a following X leaves
                // the space unchanged.
                switch (space.name[0])
                {
                    case 'C':
                        space.airspaceClass = AirspaceClasses.C;
                        break;
                    case 'D':
                        space.airspaceClass = AirspaceClasses.D;
                        break;
                    case 'F':
                        if (space.name[1] == 'X')
                            space.airspaceClass = AirspaceClasses.F;
                        break;
                    case 'H':
                        if (space.name[1] == 'X')
                            space.airspaceClass = AirspaceClasses.D;
                        break;
                    case 'S':
                        if (space.name[1] == 'X')
                            space.airspaceType = AirspaceTypes.Soaring;
                        break;
                    default:
                        if (space.name.StartsWith("TMZ"))
                            space.airspaceType = AirspaceTypes.TMZ;
                        break;
                }
            }
            else if (overwriteType)
            {
                // Maps each SUATypes value to the AirspaceTypes member of the same name; any value
                // not listed falls to Unknown.
                switch (defaultType)
                {
                    case SUATypes.CTACTR:
                        space.airspaceType = AirspaceTypes.ControlArea;
                        break;
                    case SUATypes.Alert:
                        space.airspaceType = AirspaceTypes.Alert;
                        break;
                    case SUATypes.Danger:
                        space.airspaceType = AirspaceTypes.Danger;
                        break;
                    case SUATypes.MilitaryAerodromeTraffic:
                        space.airspaceType = AirspaceTypes.MilitaryAerodromeTraffic;
                        break;
                    case SUATypes.Military:
                        space.airspaceType = AirspaceTypes.Military;
                        break;
                    case SUATypes.Other:
                        space.airspaceType = AirspaceTypes.Other;
                        break;
                    case SUATypes.Prohibited:
                        space.airspaceType = AirspaceTypes.Prohibited;
                        break;
                    case SUATypes.Restricted:
                        space.airspaceType = AirspaceTypes.Restricted;
                        break;
                    case SUATypes.Soaring:
                        space.airspaceType = AirspaceTypes.Soaring;
                        break;
                    case SUATypes.Temporary:
                        space.airspaceType = AirspaceTypes.Temporary;
                        break;
                    case SUATypes.TMZ:
                        space.airspaceType = AirspaceTypes.TMZ;
                        break;
                    case SUATypes.Unknown:
                        space.airspaceType = AirspaceTypes.Unknown;
                        break;
                    case SUATypes.Warning:
                        space.airspaceType = AirspaceTypes.Warning;
                        break;
                    case SUATypes.Airway:
                        space.airspaceType = AirspaceTypes.Airway;
                        break;
                    case SUATypes.GliderProhibited:
                        space.airspaceType = AirspaceTypes.GliderProhibited;
                        break;
                    default:
                        space.airspaceType = AirspaceTypes.Unknown;
                        break;
                }
            }

            // Without overwriting, only control areas, control zones and terminal control areas
            // whose class is still Unknown get the default. With default C, an Unknown-class
            // control zone becomes C, while an Unknown restricted area stays Unknown.
            if (overwriteClass)
                space.airspaceClass = defaultClass;
            else if ((space.airspaceType == AirspaceTypes.ControlArea || space.airspaceType == AirspaceTypes.ControlZone || space.airspaceType == AirspaceTypes.TerminalControlArea) && (space.airspaceClass == AirspaceClasses.Unknown))
                space.airspaceClass = defaultClass;

            //check if last segment connects to start point
            AirspaceSegment lastSeg = (AirspaceSegment)space.points[space.points.Count - 1], firstSeg;
            // Only line and arc segments are checked for a gap; any other last segment type leaves
            // the outline as is. Endpoints are compared exactly, so any difference adds a segment.
            if (lastSeg.type == AirspaceSegmentTypes.Line || lastSeg.type == AirspaceSegmentTypes.ArcClock || lastSeg.type == AirspaceSegmentTypes.ArcCounterClock)
            {
                firstSeg = (AirspaceSegment)space.points[0];
                if (lastSeg.latTo != firstSeg.latFrom || lastSeg.lonTo != firstSeg.lonFrom)
                {
                    // Appends a closing line from the last end to the first start: a first start
                    // of 50.0/8.0 and a last end of 50.1/8.2 give a line from 50.1/8.2 to
                    // 50.0/8.0.
                    AirspaceSegment s = new AirspaceSegment();
                    s.type = AirspaceSegmentTypes.Line;
                    s.latFrom = lastSeg.latTo;
                    s.lonFrom = lastSeg.lonTo;
                    s.latTo = firstSeg.latFrom;
                    s.lonTo = firstSeg.lonFrom;
                    space.points.Add(s);
                }
            }
        }

        protected String ParseAltitude(String txt)
        {
            Regex altiType = new Regex("FL|MSL|AGL|SFC|GND");

            txt = txt.ToUpper();

            // Any keyword anywhere in the text counts, SFC and GND included. Otherwise MSL is
            // appended with no space, so "3500" becomes "3500MSL", while "fl 95" only becomes "FL
            // 95".
            if (!altiType.IsMatch(txt))
                txt += "MSL";
            
            return txt;
        }
    }
}
