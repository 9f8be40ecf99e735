/*
 * Computes the standard CRC-32 of a stream using a 256-entry lookup table built from the reflected
 * polynomial 0xEDB88320. It can also copy every byte it reads to a second stream and counts them
 * in TotalBytesRead.
 */
using System.IO;

namespace ionic.utils.zip
{
	/// <summary>
	/// Downloaded from: http://www.gzip.org/zlib/
	/// </summary>
	/// <remarks>
	/// Don't know if this is a valid translation from the C code.
	/// </remarks>
	public class CRC32 {
		public int TotalBytesRead {
			get {
				return _TotalBytesRead;
			}
		}

		public uint GetCrc32(System.IO.Stream input)
		{
			return GetCrc32AndCopy(input, null);
		}

		private const int BUFFER_SIZE = 8192;

		public uint GetCrc32AndCopy(System.IO.Stream input, System.IO.Stream output)
		{
			unchecked {
				uint crc32Result;
				// The register starts at all ones and is inverted at the end, so an empty stream
				// returns ~0xFFFFFFFF, which is 0.
				crc32Result = 0xFFFFFFFF;
				byte[] buffer = new byte[BUFFER_SIZE];
				int readSize = BUFFER_SIZE;

				_TotalBytesRead = 0;
				int count = input.Read(buffer, 0, readSize);
				// Each chunk is written out as it is read; the final zero-count read writes
				// nothing.
				if (output != null) output.Write(buffer, 0, count);
				_TotalBytesRead += count;
				while (count > 0) {
					for (int i = 0; i < count; i++) {
						crc32Result = ((crc32Result) >> 8) ^ crc32Table[(buffer[i]) ^ ((crc32Result) & 0x000000FF)];
					}
					count = input.Read(buffer, 0, readSize);
					if (output != null) output.Write(buffer, 0, count);
					_TotalBytesRead += count;
				}

				return ~crc32Result;
			}
		}

		private uint[] crc32Table;
		private int _TotalBytesRead = 0;

		public CRC32()
		{
		    unchecked {
				uint dwPolynomial = 0xEDB88320;
				uint i, j;

				crc32Table = new uint[256];

				uint dwCrc;
				for(i = 0; i < 256; i++)
				{
					// Each table entry is the CRC of one byte value after eight shift-and-xor
					// steps.
					dwCrc = i;
					for(j = 8; j > 0; j--)
					{
						if ((dwCrc & 1) == 1)
						{
							dwCrc = (dwCrc >> 1) ^ dwPolynomial;
						}
						else
						{
							dwCrc >>= 1;
						}
					}
					crc32Table[i] = dwCrc;
				}
			}
		}

	}
}
