using System;
using System.IO;
using System.Text;

namespace SoaringDotNET.FileFormats
{
	/// <summary>
	/// Writes a Palm database: the 78-byte header, then what the caller hands on, all big-endian
	/// as a Palm reads it.
	/// </summary>
	public class PDBFile
	{
		public class PDBHeader
		{
			public string fileName = "";
			public ushort flags;
			public ushort version;
			public string type = "";
			public string creator = "";
			public int uniqueID;
			public ushort numRecords;
		}

		public PDBHeader header = new PDBHeader();
		private BinaryWriter writer;

		public PDBFile(Stream stream)
		{
			writer = new BinaryWriter(stream);
		}

		/// <summary>
		/// Name (32 bytes), attributes, version, creation, modification and backup dates (seconds
		/// since 1904, never backed up), modification number, appInfo and sortInfo offsets, type,
		/// creator, unique id seed, next record list, record count.
		/// </summary>
		public void WriteHeader()
		{
			byte[] name = new byte[32];
			Encoding.ASCII.GetBytes(header.fileName, 0, Math.Min(header.fileName.Length, 31), name, 0);
			writer.Write(name);
			Write(header.flags);
			Write(header.version);
			int now = unchecked((int)(uint)(DateTime.Now - new DateTime(1904, 1, 1)).TotalSeconds);
			Write(now);
			Write(now);
			Write(0);
			Write(0);
			Write(0);
			Write(0);
			writer.Write(Encoding.ASCII.GetBytes(header.type.PadRight(4).Substring(0, 4)));
			writer.Write(Encoding.ASCII.GetBytes(header.creator.PadRight(4).Substring(0, 4)));
			Write(header.uniqueID);
			Write(0);
			Write(header.numRecords);
		}

		public void Write(int value)
		{
			WriteBigEndian(BitConverter.GetBytes(value));
		}

		public void Write(byte value)
		{
			writer.Write(value);
		}

		public void Write(float value)
		{
			WriteBigEndian(BitConverter.GetBytes(value));
		}

		public void Write(ushort value)
		{
			WriteBigEndian(BitConverter.GetBytes(value));
		}

		/// <summary>
		/// Writes the first count values.
		/// </summary>
		public void Write(short[] values, int count)
		{
			for (int i = 0; i < count; i++)
				WriteBigEndian(BitConverter.GetBytes(values[i]));
		}

		public void Close()
		{
			writer.Close();
		}

		private void WriteBigEndian(byte[] bytes)
		{
			if (BitConverter.IsLittleEndian)
				Array.Reverse(bytes);
			writer.Write(bytes);
		}
	}
}
