/*
 * Decodes a packed level file. Byte 0 holds width and height as two 4-bit values, bytes 1-4 a
 * little-endian uint32 level count, and after that comes a table of uint32 offsets to level
 * records. ReadLevel seeks through that table to one record: a line-count byte, then for each line
 * a point-count byte and one packed coordinate byte per point.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace LevelGenerator
{
	public class BLevel
	{
		public uint Width { get; set; }
		public uint Height { get; set; }
		public List<BLine> Lines { get; set; }
	}

	public class BLine
	{
		public List<Point> Points { get; set; }
	}

	public class BinaryLoad 
	{
		public List<uint> LevelOffsets = new List<uint>();

		public MemoryStream LevelsMS = new MemoryStream();

		public static uint GetNumberOfLevels(byte[] data)
		{
			using(MemoryStream MS = new MemoryStream(data))
			{
				using(BinaryReader MyReader = new BinaryReader(MS))
				{
					MyReader.ReadByte();
					return MyReader.ReadUInt32();
				}
			}
		}

		public static BLevel ReadLevel(byte[] data, int levelToRead)
		{
			BLevel level = new BLevel();

			using(MemoryStream MS = new MemoryStream(data))
			{
				using(BinaryReader MyReader = new BinaryReader(MS))
				{
					Vector2 widthHeight = ConvertByteToPair(MyReader.ReadByte());
					level.Width = (uint)widthHeight.x;
					level.Height = (uint)widthHeight.y;
					uint numLevels = MyReader.ReadUInt32();
					// Entry n sits at byte 1 + 4n; the count fills bytes 1-4, so n = 1 reads byte
					// 5.
					int offsetPosition = 1 + (4 * levelToRead);
					MS.Position = offsetPosition;
					uint levelOffset = MyReader.ReadUInt32();
					MS.Position = levelOffset;

					byte numLines = MyReader.ReadByte();
					level.Lines = new List<BLine>();
					for(int i=0; i < numLines; i++)
					{
						BLine line = new BLine();
						line.Points = new List<Point>();
						byte numPoints = MyReader.ReadByte();
						for(int j=0; j < numPoints; j++)
						{
							Vector2 p = ConvertByteToPair(MyReader.ReadByte());
							line.Points.Add(new Point((int)p.x,(int)p.y));
						}
						level.Lines.Add(line);
					}
				}
			}
			return level;
		}

		/// <summary>
		/// Puts the low nibble in first and the high nibble in second, so 0x52 gives (2, 5) and
		/// each value is 0-15.
		/// </summary>
		static Vector2 ConvertByteToPair(byte val)
		{
			uint b = val;
			uint first = b & 0x0F;
			uint second = (b & 0xF0) >> 4;
			return new Vector2(first,second);
		}
	}
}
