/*
 * Parses a Windows file group descriptor from a memory stream: a 32-bit item count followed by
 * that many fixed-size, wide-character file descriptor records. FileGroupDescriptor reads the
 * count and checks that it fits in the remaining bytes. It then builds each FileDescriptor, whose
 * constructor reads its fields through the FileDescriptorReader helpers. Every helper advances the
 * one shared stream position, so the read order must match the record layout, and any short read
 * throws ApplicationException.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace FileDescriptors
{
	/// <summary>
	/// Static helpers that each consume exactly the bytes they decode from the current stream
	/// position.
	/// </summary>
	class FileDescriptorReader
	{
		public static unsafe uint readUInt32(MemoryStream stream)
		{
			byte[] thirtyTwoBitBuffer = new Byte[4];

			// Data is stored little endian according to PE32 PDF
			if (stream.Read(thirtyTwoBitBuffer, 0, 4) != 4)
			{
				throw new System.ApplicationException("Could not read 4 contiguous bytes from the memory stream.");
			}

			uint result = 0;
			byte* pThirtyTwoBits = (byte*)&result;

			// Byte i is copied to offset i of result, so the stream's byte order is kept in
			// memory; on a little-endian host the bytes 01 00 00 00 give 1.
			for (int i = 0; i < thirtyTwoBitBuffer.Length; ++i)
			{
				pThirtyTwoBits[i] = thirtyTwoBitBuffer[i];
			}

			return result;
		}

		public static unsafe int readInt32(MemoryStream stream)
		{
			byte[] thirtyTwoBitBuffer = new Byte[4];

			// Data is stored little endian according to PE32 PDF
			if (stream.Read(thirtyTwoBitBuffer, 0, 4) != 4)
			{
				throw new System.ApplicationException("Could not read 4 contiguous bytes from the memory stream.");
			}

			int result = 0;
			byte* pThirtyTwoBits = (byte*)&result;

			for (int i = 0; i < thirtyTwoBitBuffer.Length; ++i)
			{
				pThirtyTwoBits[i] = thirtyTwoBitBuffer[i];
			}

			return result;
		}

		public static unsafe ulong readUInt64(MemoryStream stream)
		{
			byte[] sixtyfourBitBuffer = new Byte[8];

			// Data is stored little endian according to PE32 PDF
			if (stream.Read(sixtyfourBitBuffer, 0, 8) != 8)
			{
				throw new System.ApplicationException("Could not read 8 contiguous bytes from the memory stream.");
			}

			ulong result = 0;
			byte* pSixtyFourBits = (byte*)&result;

			for (int i = 0; i < sixtyfourBitBuffer.Length; ++i)
			{
				pSixtyFourBits[i] = sixtyfourBitBuffer[i];
			}

			return result;
		}

		public static UInt32 readDWORD(MemoryStream stream)
		{
			return readUInt32(stream);
		}

		public static Byte[] readBytes(MemoryStream stream, int size)
		{
			Byte[] result = new Byte[size];

			// The stream has already advanced by however many bytes were read when this throws.
			if (stream.Read(result, 0, size) != size)
			{
					throw new System.ApplicationException("Could not read " +
						size + " contiguous bytes from the memory stream.");
			}

			return result;
		}

		public static Byte[] readCLSID(MemoryStream stream)
		{
			return readBytes(stream, 16);
		}

		public static SIZEL readSIZEL(MemoryStream stream)
		{
			SIZEL result = new SIZEL();
			result.cx = readInt32(stream);
			result.cy = readInt32(stream);

			return result;
		}

		public static POINTL readPOINTL(MemoryStream stream)
		{
			POINTL result = new POINTL();
			// POINTL coordinates are read as unsigned, while SIZEL uses signed values.
			result.x = readDWORD(stream);
			result.y = readDWORD(stream);

			return result;
		}

		public static FILETIME readFILETIME(MemoryStream stream)
		{
			FILETIME result = new FILETIME();
			result.lowDateTime = readDWORD(stream);
			result.highDateTime = readDWORD(stream);

			return result;
		}

		public static char readChar(MemoryStream stream)
		{
			// Unicode encoding in C-Sharp is 2 bytes.
			// Reading char by char.
			Byte[] result = readBytes(stream, 2);

			return (char)BitConverter.ToUInt16(result, 0);
		}

		public static string readPath(MemoryStream stream)
		{
			// Max file path value according to win32 API is 260, see
			// http://msdn.microsoft.com/en-us/library/aa365236%28VS.85%29.aspx
			StringBuilder result = new StringBuilder();
			bool stopAppending = false;

			// All 260 characters (520 bytes) are consumed even after the terminator, so the stream
			// lands at the start of the next record; "a.txt" followed by NUL still reads 520 bytes
			// and returns "a.txt".
			for (int i = 0; i < 260; i++)
			{
				char currentChar = readChar(stream);
				if (!stopAppending)
				{
					if (currentChar == 0)
					{
						stopAppending = true;
					}
					else
					{
						result.Append(currentChar);
					}
				}
			}

			return result.ToString();
		}
	}

	public class FileGroupDescriptor
	{
		/// <summary>
		/// The private constructor leaves only the static entry point usable.
		/// </summary>
		private FileGroupDescriptor() { }

		public static FileDescriptor[] getFileDescriptors(MemoryStream stream)
		{
			// Each FILEDESCRIPTORW entry occupies 592 bytes in the stream.
			const long descriptorSize = 592;

			UInt32 cItems = FileDescriptorReader.readDWORD(stream);
			long remaining = stream.Length - stream.Position;
			// Checking the count against the remaining bytes before allocating keeps a bogus count
			// from creating a huge array; with 1200 bytes left, at most 2 records fit, so a count
			// of 3 throws.
			if (remaining < 0 || cItems > remaining / descriptorSize)
			{
				throw new System.ApplicationException("Could not read " +
					cItems + " file descriptors from the memory stream.");
			}

			FileDescriptor[] result = new FileDescriptor[cItems];

			for (int i = 0; i < result.Length; i++)
			{
				result[i] = new FileDescriptor(stream);
			}

			return result;
		}
	}

	public class FileDescriptor
	{
		public UInt32 flags;        // FD_ATTRIBUTES, FD_FILETIME etc.
		public Byte[] clsid;        // CLSID
		public SIZEL size;          // use if FD_SIZE flag is present
		public POINTL point;        // use if FD_POINT flag is present
		public UInt32 fileAttributes; // FILE_ATTRIBUTE_DIRECTORY, FILE_ATTRIBUTE_NORMAL etc.
		public FILETIME creationTime; // if FD_CREATETIME flag is present
		public FILETIME lastAccessTime; // if FD_ACCESSTIME
		public FILETIME lastWriteTime; // if FD_WRITESTIME
		public UInt32 fileSizeHigh; // if FD_FILESIZE
		public UInt32 fileSizeLow; // if FD_FILESIZE
		public string fileName;

		/// <summary>
		/// The fields total 4+16+8+8+4+24+4+4 = 72 bytes plus 520 for the path, which gives the
		/// 592-byte record assumed by getFileDescriptors.
		/// </summary>
		internal FileDescriptor(MemoryStream stream)
		{
			flags = FileDescriptorReader.readDWORD(stream);
			clsid = FileDescriptorReader.readCLSID(stream);
			size = FileDescriptorReader.readSIZEL(stream);
			point = FileDescriptorReader.readPOINTL(stream);
			fileAttributes = FileDescriptorReader.readDWORD(stream);
			creationTime = FileDescriptorReader.readFILETIME(stream);
			lastAccessTime = FileDescriptorReader.readFILETIME(stream);
			lastWriteTime = FileDescriptorReader.readFILETIME(stream);
			fileSizeHigh = FileDescriptorReader.readDWORD(stream);
			fileSizeLow = FileDescriptorReader.readDWORD(stream);
			fileName = FileDescriptorReader.readPath(stream);
		}
	}

	/// <summary>
	/// SIZEL, POINTL and FILETIME are plain field holders that the reader fills in declaration
	/// order.
	/// </summary>
	public class SIZEL
	{
		public int cx;
		public int cy;
	}

	public class POINTL
	{
		public UInt32 x;
		public UInt32 y;
	}

	public class FILETIME
	{
		public UInt32 lowDateTime;
		public UInt32 highDateTime;
	}
}
