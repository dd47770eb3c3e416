using System;
using System.Collections;
using SoaringDotNET.Data;
using SoaringDotNET.GUI;

namespace SoaringDotNET.Recorders
{
	/// <summary>
	/// Provides access to the internal database of a Volkslogger.
	/// </summary>
	internal class VolksloggerDatabase
	{
		#region Constants, Enumerations and Structs
		#region DBOffsets
		enum DBOffsets
		{
			DBBBeg = 0,
			DBBEnd = 12288,
			FrmBeg = 0x3000,
			FrmEnd = 0x4000
		}
		#endregion
		#region VolksloggerDBHeader
		/// <summary>
		/// One 6-byte directory entry per table at offset 6*index in dbBlock: first record address
		/// (big-endian), last record address (big-endian), record length, key length.
		/// </summary>
		struct Header
		{
			internal int dsCount;
			internal uint firstDs;
			internal uint lastDs;
			internal int dsLength;
			internal int keyLength;
		}
		#endregion
		#endregion
		Header[] headers = new Header[8];
		byte[] dbBlock;
		byte[] declBlock;

		internal WaypointCatalog waypoints;
		internal ArrayList tasks;
		internal ArrayList pilots;

        internal FlightDeclaration flightDeclaration;
        internal Task declarationTask;

		/// <summary>
		/// Constructor of a new database
		/// </summary>
		public VolksloggerDatabase()
		{
			waypoints = new WaypointCatalog();
			tasks = new ArrayList();
			pilots = new ArrayList();
            flightDeclaration = new FlightDeclaration();
            declarationTask = new Task();

			InitDB();
		}

		/// <summary>
		/// Constructor for an existing database
		/// </summary>
		/// <param name="buffer"></param>
		public VolksloggerDatabase(byte[] buffer) : this()
		{
			// Copy data into block
			Buffer.BlockCopy(buffer,(int)DBOffsets.DBBBeg,dbBlock,0,dbBlock.Length);
			Buffer.BlockCopy(buffer,(int)DBOffsets.FrmBeg,declBlock,0,declBlock.Length);

			// Get table information
			for(int i=0;i<headers.Length;i++)
			{
				// An entry whose first two bytes are 0xFF is an unused table; its header keeps the
				// 0xFFFF defaults set by InitDB.
				if(dbBlock[6*i]!=0xFF || dbBlock[6*i+1]!=0xFF)
				{
					headers[i].firstDs = 0x100u * dbBlock[6*i]   + dbBlock[6*i+1];
					headers[i].lastDs  = 0x100u * dbBlock[6*i+2] + dbBlock[6*i+3];
					headers[i].dsLength = dbBlock[6*i+4];
					headers[i].keyLength = dbBlock[6*i+5];
				}
			}

			// Waypoints
			uint pos;
			int count;

			if(headers[0].firstDs!=0xFFFFu)
			{
				// The second argument is the number of bytes read per record, so a table whose
				// last record would run past the DB block yields no records instead of an
				// out-of-range read.
				count = this.GetRecordCount(0,13);
				pos = headers[0].firstDs;
				while(count-->0)
				{
					waypoints.Add(this.GetWP((int)pos,dbBlock));
					pos += (uint)headers[0].dsLength;
				}
			}

			// Tasks
			if(headers[3].firstDs!=0xFFFFu)
			{
				count = this.GetRecordCount(3,144);
				pos = headers[3].firstDs;
				while(count-->0)
				{
					tasks.Add(this.GetTask((int)pos));
					pos += (uint)headers[3].dsLength;
				}
			}

			// Pilots
			if(headers[1].firstDs!=0xFFFFu)
			{
				count = this.GetRecordCount(1,16);
				pos = headers[1].firstDs;
				while(count-->0)
				{
					pilots.Add(this.GetPilot((int)pos));
					pos += (uint)headers[1].dsLength;
				}
			}

			// Replaces the declaration created by the chained constructor, so pilot starts out as
			// whatever a new FlightDeclaration holds.
			flightDeclaration = new FlightDeclaration();
			string s;
			int endpos;
			int field;
			// Pilots
			for(int i=0;i<4;i++)
			{
				// The pilot name is stored as up to four 16-byte fields with ids 1 to 4; each
				// piece is cut at the first NUL, trimmed and joined with single spaces.
				if((field = FindDeclarationField(1+i))<0) continue;
				s = System.Text.Encoding.ASCII.GetString(declBlock,field+2,16);
				if((endpos = s.IndexOf('\x00'))!=-1)
				{
					s = s.Substring(0,endpos);
				}
				flightDeclaration.pilot += s.Trim()+' ';
			}
			flightDeclaration.pilot = flightDeclaration.pilot.TrimEnd(' ').ToUpper();

			// Glider ID
			if((field = FindDeclarationField(6))>=0)
			{
				s = System.Text.Encoding.ASCII.GetString(declBlock,field+2,7);
				if((endpos = s.IndexOf('\x00'))!=-1)
				{
					s = s.Substring(0,endpos);
				}
				flightDeclaration.gliderId = s.Trim().ToUpper();
			}

			// Glider type
			if((field = FindDeclarationField(5))>=0)
			{
				s = System.Text.Encoding.ASCII.GetString(declBlock,field+2,12);
				if((endpos = s.IndexOf('\x00'))!=-1)
				{
					s = s.Substring(0,endpos);
				}
				flightDeclaration.gliderType = s.Trim().ToUpper();
			}

			// Competition class
			if((field = FindDeclarationField(8))>=0)
			{
				s = System.Text.Encoding.ASCII.GetString(declBlock,field+2,12);
				if((endpos = s.IndexOf('\x00'))!=-1)
				{
					s = s.Substring(0,endpos);
				}
				flightDeclaration.competitionClass = s.Trim().ToUpper();
			}
	
			// Competition ID
			if((field = FindDeclarationField(7))>=0)
			{
				// The three characters are trimmed and upper-cased before the NUL cut, and again
				// after it.
				s = System.Text.Encoding.ASCII.GetString(declBlock,field+2,3).TrimEnd(' ').ToUpper();
				if((endpos = s.IndexOf('\x00'))!=-1)
				{
					s = s.Substring(0,endpos);
				}
				flightDeclaration.competitionId = s.Trim().ToUpper();
			}

			// Start of task
			if((field = FindDeclarationField(32))>=0)
			{
				// Declared points are appended to declarationTask in file order: start (32),
				// second point (33), turnpoints (49 onward), then finish (34).
				this.GetDeclWP(field+2);
			}

			// Second point of task
			if((field = FindDeclarationField(33))>=0)
			{
				this.GetDeclWP(field+2);
			}

			// Turnpoints
			if((field = FindDeclarationField(16))>=0)
			{
				// Field 16 holds the turnpoint count; ids 49+i that are absent are skipped, so the
				// task can hold fewer points than this count.
				int points = declBlock[field+2];
				for(int i=0;i<points;i++)
				{
					if((field = FindDeclarationField(49+i))<0) continue;
					this.GetDeclWP(field+2);
				}
			}

			// Finish line
			if((field = FindDeclarationField(34))>=0)
			{
				// The finish is added twice, giving the task a closing point after the finish,
				// mirroring how GetTask adds a landing point.
				this.GetDeclWP(field+2);
				this.GetDeclWP(field+2);
			}
		}

		/// <summary>
		/// Returns the number of records of a table whose records all lie inside the DB block
		/// </summary>
		/// <param name="table">Table number</param>
		/// <param name="recordLength">Number of bytes read per record</param>
		private int GetRecordCount(int table, int recordLength)
		{
			Header h = headers[table];
			// Returns 0 for an unused table, a non-positive record length, a reversed range, or a
			// last record that would overflow the block. Example: firstDs 48, lastDs 74, dsLength
			// 13 gives 1+26/13 = 3 records.
			if(h.firstDs==0xFFFFu || h.dsLength<=0 || h.lastDs<h.firstDs || h.lastDs+(uint)recordLength>(uint)dbBlock.Length)
			{
				return 0;
			}
			return 1+(int)((h.lastDs-h.firstDs)/(uint)h.dsLength);
		}

		/// <summary>
		/// Sets up a new empty DB and its structures in memory
		/// </summary>
		private void InitDB()
		{
			// Both blocks start as all 0xFF, which this format treats as empty memory;
			// FindDeclarationField therefore reads no 0 length byte in an untouched declaration
			// block.
			dbBlock = new byte[(int)DBOffsets.DBBEnd];
			declBlock = new byte[(int)(DBOffsets.FrmEnd-DBOffsets.FrmBeg)];

			// Initialize data blocks
			for(int i=0;i<dbBlock.Length;i++) dbBlock[i] = 0xFF;
			for(int i=0;i<declBlock.Length;i++) declBlock[i] = 0xFF;

			// Initialize table information
			for(int i=0;i<headers.Length;i++)
			{
				headers[i].dsCount = 0;
				headers[i].firstDs = 0xFFFFu;
				headers[i].lastDs = 0xFFFFu;
			}
			// Default record and key lengths for tables 0 to 3; tables 4 to 7 keep length 0.
			headers[0].dsLength = 13;
			headers[0].keyLength = 6;
			headers[1].dsLength = 16;
			headers[1].keyLength = 16;
			headers[2].dsLength = 7;
			headers[2].keyLength = 7;
			headers[3].dsLength = 144;
			headers[3].keyLength = 14;
		}

		/// <summary>
		/// Builds a new DB in memory that consists of dbBlock + declBlock.
		/// </summary>
        internal byte[] BuildDB()
        {
            // Copy memory data to file buffer
            byte[] data = new byte[(int)DBOffsets.FrmEnd];

            // Records start at 48, right after the eight 6-byte table directory entries.
            int pos = 48;
            byte[] ds;

            // Resets both blocks and all headers, so the image is built only from the waypoints,
            // pilots, tasks and declaration held in memory.
            InitDB();
            // Put in waypoints
            ds = new byte[headers[0].dsLength];
            headers[0].firstDs = (uint)pos;
            int count = 0;
            foreach (WayPoint wp in this.waypoints)
            {
                // At most 500 waypoints, 25 pilots and 25 tasks are written; further entries are
                // dropped.
                if (count >= 500) break;
                this.PutWP(wp, ds);
                pos = this.AddDs(0, pos, ds);
                count++;
            }
            // Each table must be closed before the next one starts, because AddDs only writes
            // while lastDs is still 0xFFFF.
            this.CloseTable(0);

            // Pilots
            ds = new byte[headers[1].dsLength];
            headers[1].firstDs = (uint)pos;
            count = 0;
            foreach (Pilot p in this.pilots)
            {
                if (count >= 25) break;
                this.PutPilot(p, ds);
                pos = this.AddDs(1, pos, ds);
                count++;
            }
            this.CloseTable(1);

            // Tasks
            ds = new byte[headers[3].dsLength];
            headers[3].firstDs = (uint)pos;
            count = 0;
            foreach (Task t in this.tasks)
            {
                if (count >= 25) break;
                this.PutTask(t, ds);
                pos = this.AddDs(3, pos, ds);
                count++;
            }
            this.CloseTable(3);

            // Pilot names
            pos = 0;
            byte[] buffer = new byte[16];
            // Padded to 64 so the four 16-byte slices can always be taken; text past 64 characters
            // is not written.
            string pilotname = this.flightDeclaration.pilot.ToUpper().PadRight(64);
            for (int i = 0; i < 4; i++)
            {
                System.Text.Encoding.ASCII.GetBytes(pilotname, i * 16, 16, buffer, 0);
                pos = this.AddFDFDs(1 + i, pos, buffer);
            }
            // ID
            buffer = new byte[7];
            System.Text.Encoding.ASCII.GetBytes(this.flightDeclaration.gliderId.ToUpper().PadRight(7), 0, 7, buffer, 0);
            pos = this.AddFDFDs(6, pos, buffer);
            // Glider type
            buffer = new byte[12];
            System.Text.Encoding.ASCII.GetBytes(this.flightDeclaration.gliderType.ToUpper().PadRight(12), 0, 12, buffer, 0);
            pos = this.AddFDFDs(5, pos, buffer);
            System.Text.Encoding.ASCII.GetBytes(this.flightDeclaration.competitionClass.ToUpper().PadRight(12), 0, 12, buffer, 0);
            pos = this.AddFDFDs(8, pos, buffer);
            buffer = new byte[3];
            System.Text.Encoding.ASCII.GetBytes(this.flightDeclaration.competitionId.ToUpper().PadRight(3), 0, 3, buffer, 0);
            pos = this.AddFDFDs(7, pos, buffer);
            // Task points
            buffer = new byte[16];
            // Needs start, second point, at least one turnpoint slot and finish; with fewer than 4
            // points no task fields are written.
            if (this.declarationTask.Count >= 4)
            {
                this.PutDeclWP(this.declarationTask[0], this.declarationTask.GetSector(0), buffer);
                pos = this.AddFDFDs(32, pos, buffer);
                this.PutDeclWP(this.declarationTask[1], this.declarationTask.GetSector(1), buffer);
                pos = this.AddFDFDs(33, pos, buffer);
                int i;
                // Turnpoints use ids 49 upward, at most 8 (indices 2 to 9). Example: Count 6
                // writes indices 2 and 3 as ids 49 and 50, then index 4 as the finish.
                for (i = 2; i < Math.Min(this.declarationTask.Count - 2, 10); i++)
                {
                    this.PutDeclWP(this.declarationTask[i], this.declarationTask.GetSector(i), buffer);
                    pos = this.AddFDFDs(49 + (i - 2), pos, buffer);
                }
                this.PutDeclWP(this.declarationTask[i], this.declarationTask.GetSector(i), buffer);
                pos = this.AddFDFDs(34, pos, buffer);
                buffer = new byte[1];
                // Count minus 4 is written as the turnpoint count; GetDeclWP adds the finish twice
                // when reading, which accounts for one of the extra points.
                buffer[0] = (byte)(this.declarationTask.Count - 4);
                pos = this.AddFDFDs(16, pos, buffer);
            }

            // Copy to file buffer
            Buffer.BlockCopy(dbBlock, 0, data, (int)DBOffsets.DBBBeg, dbBlock.Length);
            Buffer.BlockCopy(declBlock, 0, data, (int)DBOffsets.FrmBeg, declBlock.Length);

            return data;
        }

        /// <summary>
		/// Adds an task to the database
		/// </summary>
		/// <param name="t">Task to be added</param>
        private void PutTask(Task t, byte[] buffer)
        {
            int waypoints_in_task;
            int pos = 0;
            byte[] wpBuffer = new byte[headers[0].dsLength];

            System.Text.Encoding.ASCII.GetBytes(t.Name.ToUpper().PadRight(14), 0, 14, buffer, 0);
            pos += 14;
            // Record layout: 14-byte name, then ten 13-byte waypoints, 144 bytes in all. The first
            // and last task points are skipped as takeoff and landing, and at most 10 middle
            // points are kept.
            for (waypoints_in_task = 1; waypoints_in_task < Math.Min(t.Count - 1, 11); waypoints_in_task++)
            {
                this.PutWP(t[waypoints_in_task], wpBuffer);
                Buffer.BlockCopy(wpBuffer, 0, buffer, pos, wpBuffer.Length);
                pos += wpBuffer.Length;
            }
            wpBuffer = new byte[headers[0].dsLength];
            for (int i = 0; i < wpBuffer.Length; i++) wpBuffer[i] = 0xFF;
            // Unused waypoint slots are filled with 0xFF so GetTask stops at the first slot whose
            // name does not start with a letter or digit.
            while (waypoints_in_task <= 10)
            {
                Buffer.BlockCopy(wpBuffer, 0, buffer, pos, wpBuffer.Length);
                pos += wpBuffer.Length;
                waypoints_in_task++;
            }
        }

		/// <summary>
		/// Adds a pilot to the database
		/// </summary>
		/// <param name="p">Pilot to be added</param>
        private void PutPilot(Pilot p, byte[] buffer)
        {
            System.Text.Encoding.ASCII.GetBytes((string.Format("{0} {1}", p.FirstName, p.LastName)).ToUpper().PadRight(16), 0, 16, buffer, 0);
        }

        private void PutDeclWP(WayPoint wp, SectorDefinition sector, byte[] buffer)
        {
            this.PutWP(wp, buffer);
            // Direction is stored in 2-degree steps, so odd degrees are rounded down.
            buffer[13] = (byte)(sector.directionFrom / 2);
            switch (sector.sectorType)
            {
                case SectorTypes.Line:
                    buffer[15] = 1;
                    // Determine radius
                    int h = 0;
                    // Line width in half-kilometres is stored as two nibbles whose product is the
                    // value; the first x from 1 up that divides it with a quotient of 15 or less
                    // is used. Example: radius1 5000 gives 10, so h=1, r=10, byte 0x1A. If no pair
                    // fits, the byte is 0.
                    int radius = sector.radius1 * 2 / 1000;
                    int r = 0;
                    for (int x = 1; x <= 15; x++)
                    {
                        if ((radius % x == 0) && (radius / x <= 15))
                        {
                            h = x;
                            r = radius / x;
                            break;
                        }
                    }
                    buffer[14] = (byte)((h << 4) + r);
                    break;
                case SectorTypes.Sector:
                    buffer[15] = 0;
                    // Low nibble is radius2 in 100 m steps, high nibble is radius1 in km; both are
                    // capped at 15 and rounded down.
                    int r1 = sector.radius2 / 100;
                    if (r1 > 15) r1 = 15;
                    int r2 = sector.radius1 / 1000;
                    if (r2 > 15) r2 = 15;
                    buffer[14] = (byte)(r1 + (r2 << 4));
                    break;
                default:
                    // Point of start etc. has no sector direction or size
                    buffer[13] = 180;
                    buffer[14] = 0xF0;
                    buffer[15] = 0;
                    break;
            }
        }

		/// <summary>
		/// Adds a waypoint to the database
		/// </summary>
		/// <param name="wp">Waypoint to be added</param>
        private void PutWP(WayPoint wp, byte[] buffer)
        {
            byte flags = 0;
            System.Text.Encoding.ASCII.GetBytes(wp.shortName.ToUpper().PadRight(6), 0, 6, buffer, 0);

            // Coordinates are stored as magnitude divided by 6 in 23 bits (latitude) and 24 bits
            // (longitude); signs are kept in the top bits of bytes 6 and 7.
            int lat = Math.Abs(wp.Latitude / 6);
            int lon = Math.Abs(wp.Longitude / 6);
            if (wp.type == WayPointTypeId.Airport || wp.type == WayPointTypeId.Glidersite)
            {
                flags = 0x04;
            }
            if (wp.surface == SurfaceTypeId.Hard)
            {
                flags = (byte)(flags | 0x02);
            }
            if (wp.landable)
            {
                flags = (byte)(flags | 0x01);
            }
            // A set top bit here means negative longitude, the opposite sense to latitude.
            buffer[6] = (byte)((flags & 0x7f) | (wp.Longitude < 0 ? 0x80 : 0));
            // A set top bit means positive latitude, so a latitude of exactly 0 is stored as
            // negative and read back as 0.
            buffer[7] = (byte)((lat >> 16) | (wp.Latitude > 0 ? 0x80 : 0));
            lat = lat % 0x10000;
            buffer[8] = (byte)(lat >> 8);
            buffer[9] = (byte)(lat % 0x100);
            buffer[10] = (byte)(lon >> 16);
            lon = lon % 0x10000;
            buffer[11] = (byte)(lon >> 8);
            buffer[12] = (byte)(lon % 0x100);
        }

        private void GetDeclWP(int pos)
        {
            declarationTask.Add(GetWP(pos, declBlock));
            SectorDefinition sector = declarationTask.GetSector(declarationTask.Count - 1);
            Volkslogger.VLSectorTypes type = (Volkslogger.VLSectorTypes)declBlock[pos + 15];
            sector.directionFrom = declBlock[pos + 13] * 2;
            if (type == Volkslogger.VLSectorTypes.LINE)
            {
                sector.sectorType = SectorTypes.Line;
                // Reverses PutDeclWP's line encoding: low nibble times high nibble, in
                // half-kilometres. Example: 0x1A gives 10*1*500 = 5000.
                sector.radius1 = (declBlock[pos + 14] & 0x0F) * ((declBlock[pos + 14] & 0xF0) >> 4) * 1000 / 2;
            }
            else
            {
                sector.sectorType = SectorTypes.Sector;
                sector.radius1 = ((declBlock[pos + 14] & 0xF0) >> 4) * 1000;
                sector.radius2 = (declBlock[pos + 14] & 0x0F) * 100;
            }
        }

		/// <summary>
		/// Returns a waypoint at a certain entry in the database
		/// </summary>
		/// <param name="pos">Position of the waypoint in database</param>
		/// <returns></returns>
        private WayPoint GetWP(int pos, Byte[] buffer)
        {
            WayPoint wp;
            string name;
            int flags, rawlat, rawlon, lat, lon;

            name = System.Text.Encoding.ASCII.GetString(buffer, pos, 6).TrimEnd(' ').ToUpper();
            flags = buffer[pos + 6] & 0x7f;
            rawlat = (0x10000 * (buffer[pos + 7] & 0x7f)) + (0x100 * buffer[pos + 8]) + buffer[pos + 9];
            // Values round-trip to a multiple of 6, because PutWP divided by 6.
            lat = rawlat * 6;
            if ((buffer[pos + 7] & 0x80) == 0)
            {
                lat = -lat;
            }
            rawlon = (0x10000 * buffer[pos + 10]) + (0x100 * buffer[pos + 11]) + buffer[pos + 12];
            lon = rawlon * 6;
            if ((buffer[pos + 6] & 0x80) != 0)
            {
                lon = -lon;
            }

            wp = new WayPoint(lat, lon, name);
            wp.shortName = name;
            // The stored flag does not separate Airport from Glidersite; both read back as
            // Airport.
            if ((flags & 0x04) > 0)
            {
                wp.type = WayPointTypeId.Airport;
            }
            wp.landable = (flags & 0x01) > 0;
            if (wp.landable)
            {
                if ((flags & 0x02) > 0)
                {
                    wp.surface = SurfaceTypeId.Hard;
                }
                else
                {
                    wp.surface = SurfaceTypeId.Grass;
                }
            }

            return wp;
        }

		/// <summary>
		/// Returns a tasks at a certain entry in the database
		/// </summary>
		/// <param name="pos">Position of the task in database</param>
		private Task GetTask(int pos)
		{
			Task t;
			WayPoint wp;
			string s;
			
			// Task name
			s = System.Text.Encoding.ASCII.GetString(dbBlock,pos,14).TrimEnd(' ').ToUpper();
			pos += 14;
			t = new Task(s);
			// Waypoints
			for(int i=0;i<=10;i++)
			{
				wp = i<10 ? this.GetWP(pos,dbBlock) : null;
				// Stops at the first slot whose name does not start with a letter or digit, such
				// as 0xFF padding, or after the tenth slot. The first point is added twice as
				// takeoff and the last as landing; a task with no valid slot stays empty.
				if(wp!=null && Char.IsLetterOrDigit(wp.longName[0]))
				{
					if(t.Count==0) t.Add(wp); // Add takeoff OZ for first WP
					t.Add(wp);
					pos+=13;
				}
				else
				{
					if(t.Count>0) t.Add(t[t.Count-1]); // Add landing OZ for last WP
					break;
				}
			}
			return t;
		}

        /// <summary>
		/// Returns a pilots at a certain entry in the database
		/// </summary>
		/// <param name="pos">Position of the pilot in database</param>
		private Pilot GetPilot(int pos)
		{
			char[] whitespace = new char[]{' '};
			Pilot p = new Pilot();
			string[] tokens = System.Text.Encoding.ASCII.GetString(dbBlock,pos,16).TrimEnd(whitespace).ToUpper().Split(whitespace,2);
			// Splits into first name and the rest at the first space; a missing part becomes
			// "UNKNOWN".
			p.FirstName = tokens.Length>0 ? tokens[0] : "UNKNOWN";
			p.LastName = tokens.Length>1 ? tokens[1] : "UNKNOWN";
			return p;
		}

        /// <summary>
        /// Find the field in the declaration block
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Position of field in declaration block, -1 if the field is not found</returns>
        private int FindDeclarationField(int id)
        {
            // Fields form a chain of [length][id][data], starting at 0. The first field with a
            // matching id is returned; a length of 0 ends the chain. Reading past the end is
            // caught and returns -1.
            int pos = -1;
            try
            {
                int i = 0;
                while (i < this.declBlock.Length - 1)
                {
                    if (this.declBlock[i + 1] == id)
                    {
                        pos = i;
                        break;

                    }
                    if (this.declBlock[i] == 0)
                    {
                        pos = -1;
                        break;
                    }
                    i += this.declBlock[i];
                }
            }
            catch
            {
                pos = -1;
            }

            return pos;
        }

		/// <summary>
		///	Adds a data structure to the database
		/// </summary>
		/// <param name="table">Index of table containing data</param>
		/// <param name="pos">Relative position in table where data structure will be stored</param>
		/// <param name="ds">Data structure</param>
		private int AddDs(int table, int pos, byte[] ds)
		{
			int dsLen = headers[table].dsLength;
			// Adding is possible, if space is still available and no data has been written yet
			if(pos+dsLen<(int)DBOffsets.DBBEnd && headers[table].lastDs==0xFFFFu)
			{
				// Structure can be added
				Buffer.BlockCopy(ds,0,dbBlock,pos,dsLen);
				headers[table].dsCount++;
				pos += dsLen;
			}
			return pos;
		}

		/// <summary>
		///	Adds a data structure to the declaration field
		/// </summary>
		/// <param name="id">ID of table</param>
		/// <param name="pos">Relative position in table where data structure will be stored</param>
		/// <param name="buffer">Data structure</param>
		private int AddFDFDs(int id, int pos, byte[] buffer)
		{
			int dataLength = buffer.Length;
			// The bound uses FrmEnd rather than declBlock.Length, so a field near the end can fail
			// to write.
			if(pos+dataLength+2<(int)DBOffsets.FrmEnd)
			{
				// Structure can be added
				declBlock[pos] = (byte)(dataLength+2);
				declBlock[pos+1] = (byte)id;
				Buffer.BlockCopy(buffer,0,declBlock,pos+2,dataLength);
				pos += dataLength+2;
			}
			return pos;
		}

		/// <summary>
		/// Closes a database table that has been organized in the memory buffer
		/// </summary>
		/// <param name="table">Table number</param>
		private void CloseTable(int table)
		{
			int pos = table*6;
			// With no records, dsCount is 0 and lastDs wraps under firstDs, so GetRecordCount
			// reads the table back as empty.
			headers[table].lastDs = headers[table].firstDs + (uint)((headers[table].dsCount-1)*headers[table].dsLength);
			dbBlock[pos+0] = (byte)(headers[table].firstDs/0x100u);
			dbBlock[pos+1] = (byte)(headers[table].firstDs%0x100u);
			dbBlock[pos+2] = (byte)(headers[table].lastDs/0x100u);
			dbBlock[pos+3] = (byte)(headers[table].lastDs%0x100u);
			dbBlock[pos+4] = (byte)headers[table].dsLength;
			dbBlock[pos+5] = (byte)headers[table].keyLength;
		}
	} // End of class
} // End of namespace
