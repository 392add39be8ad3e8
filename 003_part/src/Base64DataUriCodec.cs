/*
 * Converts files between raw bytes and Base64 text. It can also write a "data:<type>;base64,"
 * prefix before the encoded body, and can find such a prefix inside an existing file. The
 * file-level methods open an input stream and an output stream through
 * AppEnvironment.CreateUniqueFileStream, then hand both to the stream-level workers. When a worker
 * fails, they truncate the output and try to delete it. The two workers read in matching chunks:
 * 12288 raw bytes correspond to 16384 Base64 characters. Both rely on the two lookup tables that
 * the static constructor builds before any method runs.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Resources;

/***** internal sealed class Base64DataUriCodec *****/

internal sealed class Base64DataUriCodec
{
	/// <summary>
	/// MIME types that TryReadDataUriHeader accepts after "data:". They are compared byte for byte
	/// in array order, and the first one followed by ";base64," wins.
	/// </summary>
	private static string[] ipFileNameParams;
	/// <summary>
	/// Maps a 6-bit value (0..63) to its Base64 character. EncodeBase64Stream indexes it with each
	/// 6-bit slice of a 24-bit group.
	/// </summary>
	private static byte[]   inCodeConvertTbl64;
	/// <summary>
	/// Reverse table indexed by any byte value (0..255). A valid Base64 character maps to 0..63,
	/// '=' maps to 64, and every other byte maps to 255. This lets the decoder treat "&lt; 64" as a
	/// data character and "== 64" as padding.
	/// </summary>
	private static byte[]   outCodeConvertTbl128;

	/***** static constructor *****/

	static Base64DataUriCodec()
	{
		int i;

		ipFileNameParams   = new string [] {"image/bmp", "image/jpeg", "image/png", "image/tiff"};

		inCodeConvertTbl64 = new byte []
			{
				(byte)'A',  (byte)'B',  (byte)'C',  (byte)'D',  (byte)'E',  (byte)'F',  (byte)'G',  (byte)'H',
				(byte)'I',  (byte)'J',  (byte)'K',  (byte)'L',  (byte)'M',  (byte)'N',  (byte)'O',  (byte)'P',
				(byte)'Q',  (byte)'R',  (byte)'S',  (byte)'T',  (byte)'U',  (byte)'V',  (byte)'W',  (byte)'X',
				(byte)'Y',  (byte)'Z',  (byte)'a',  (byte)'b',  (byte)'c',  (byte)'d',  (byte)'e',  (byte)'f',
				(byte)'g',  (byte)'h',  (byte)'i',  (byte)'j',  (byte)'k',  (byte)'l',  (byte)'m',  (byte)'n',
				(byte)'o',  (byte)'p',  (byte)'q',  (byte)'r',  (byte)'s',  (byte)'t',  (byte)'u',  (byte)'v',
				(byte)'w',  (byte)'x',  (byte)'y',  (byte)'z',  (byte)'0',  (byte)'1',  (byte)'2',  (byte)'3',
				(byte)'4',  (byte)'5',  (byte)'6',  (byte)'7',  (byte)'8',  (byte)'9',  (byte)'+',  (byte)'/'};

		// Sized 256 so that any byte read from the input can be used as an index without a range
		// check.
		outCodeConvertTbl128 = new byte [256];

		// Every entry starts as 255 (invalid), so only the characters assigned below decode to a
		// value.
		for (i = 0; i < 256; i++) {
			outCodeConvertTbl128[i] = 255;
		}

		outCodeConvertTbl128[ (int)(byte)'A' ] = 0;
		outCodeConvertTbl128[ (int)(byte)'B' ] = 1;
		outCodeConvertTbl128[ (int)(byte)'C' ] = 2;
		outCodeConvertTbl128[ (int)(byte)'D' ] = 3;
		outCodeConvertTbl128[ (int)(byte)'E' ] = 4;
		outCodeConvertTbl128[ (int)(byte)'F' ] = 5;
		outCodeConvertTbl128[ (int)(byte)'G' ] = 6;
		outCodeConvertTbl128[ (int)(byte)'H' ] = 7;
		outCodeConvertTbl128[ (int)(byte)'I' ] = 8;
		outCodeConvertTbl128[ (int)(byte)'J' ] = 9;
		outCodeConvertTbl128[ (int)(byte)'K' ] = 10;
		outCodeConvertTbl128[ (int)(byte)'L' ] = 11;
		outCodeConvertTbl128[ (int)(byte)'M' ] = 12;
		outCodeConvertTbl128[ (int)(byte)'N' ] = 13;
		outCodeConvertTbl128[ (int)(byte)'O' ] = 14;
		outCodeConvertTbl128[ (int)(byte)'P' ] = 15;
		outCodeConvertTbl128[ (int)(byte)'Q' ] = 16;
		outCodeConvertTbl128[ (int)(byte)'R' ] = 17;
		outCodeConvertTbl128[ (int)(byte)'S' ] = 18;
		outCodeConvertTbl128[ (int)(byte)'T' ] = 19;
		outCodeConvertTbl128[ (int)(byte)'U' ] = 20;
		outCodeConvertTbl128[ (int)(byte)'V' ] = 21;
		outCodeConvertTbl128[ (int)(byte)'W' ] = 22;
		outCodeConvertTbl128[ (int)(byte)'X' ] = 23;
		outCodeConvertTbl128[ (int)(byte)'Y' ] = 24;
		outCodeConvertTbl128[ (int)(byte)'Z' ] = 25;
		outCodeConvertTbl128[ (int)(byte)'a' ] = 26;
		outCodeConvertTbl128[ (int)(byte)'b' ] = 27;
		outCodeConvertTbl128[ (int)(byte)'c' ] = 28;
		outCodeConvertTbl128[ (int)(byte)'d' ] = 29;
		outCodeConvertTbl128[ (int)(byte)'e' ] = 30;
		outCodeConvertTbl128[ (int)(byte)'f' ] = 31;
		outCodeConvertTbl128[ (int)(byte)'g' ] = 32;
		outCodeConvertTbl128[ (int)(byte)'h' ] = 33;
		outCodeConvertTbl128[ (int)(byte)'i' ] = 34;
		outCodeConvertTbl128[ (int)(byte)'j' ] = 35;
		outCodeConvertTbl128[ (int)(byte)'k' ] = 36;
		outCodeConvertTbl128[ (int)(byte)'l' ] = 37;
		outCodeConvertTbl128[ (int)(byte)'m' ] = 38;
		outCodeConvertTbl128[ (int)(byte)'n' ] = 39;
		outCodeConvertTbl128[ (int)(byte)'o' ] = 40;
		outCodeConvertTbl128[ (int)(byte)'p' ] = 41;
		outCodeConvertTbl128[ (int)(byte)'q' ] = 42;
		outCodeConvertTbl128[ (int)(byte)'r' ] = 43;
		outCodeConvertTbl128[ (int)(byte)'s' ] = 44;
		outCodeConvertTbl128[ (int)(byte)'t' ] = 45;
		outCodeConvertTbl128[ (int)(byte)'u' ] = 46;
		outCodeConvertTbl128[ (int)(byte)'v' ] = 47;
		outCodeConvertTbl128[ (int)(byte)'w' ] = 48;
		outCodeConvertTbl128[ (int)(byte)'x' ] = 49;
		outCodeConvertTbl128[ (int)(byte)'y' ] = 50;
		outCodeConvertTbl128[ (int)(byte)'z' ] = 51;
		outCodeConvertTbl128[ (int)(byte)'0' ] = 52;
		outCodeConvertTbl128[ (int)(byte)'1' ] = 53;
		outCodeConvertTbl128[ (int)(byte)'2' ] = 54;
		outCodeConvertTbl128[ (int)(byte)'3' ] = 55;
		outCodeConvertTbl128[ (int)(byte)'4' ] = 56;
		outCodeConvertTbl128[ (int)(byte)'5' ] = 57;
		outCodeConvertTbl128[ (int)(byte)'6' ] = 58;
		outCodeConvertTbl128[ (int)(byte)'7' ] = 59;
		outCodeConvertTbl128[ (int)(byte)'8' ] = 60;
		outCodeConvertTbl128[ (int)(byte)'9' ] = 61;
		outCodeConvertTbl128[ (int)(byte)'+' ] = 62;
		outCodeConvertTbl128[ (int)(byte)'/' ] = 63;
		// The padding character gets 64, a value just outside the data range, so the decoder can
		// tell it apart from both data and invalid bytes.
		outCodeConvertTbl128[ (int)(byte)'=' ] = 64;
	}

	/***** encode binary file && output base64 data URI *****/

	public static bool EncodeFileToDataUri(string fileInputPath, ref string fileOutputPath, string fileParamString, bool isAlphaFlag, bool isBmpOfsFlag)
	{
		FileStream fileInStream = null, fileOutStream = null;
		bool       retFlag;

		// The argument checks sit outside the try block, so empty or null paths raise
		// InvalidArgumentException to the caller instead of returning false.
		if (fileInputPath == null || fileInputPath == string.Empty) {
			throw new InvalidArgumentException();
		}

		if (fileOutputPath == null || fileOutputPath == string.Empty) {
			throw new InvalidArgumentException();
		}

		try {
			/***** open files *****/

			fileInStream  = new FileStream( fileInputPath , FileMode.Open , FileAccess.Read );
			// fileOutputPath is passed by ref, so the value the caller sees afterwards, and the
			// path later given to TryDeleteFile, is whatever the helper leaves in it. A null
			// stream means no output could be created, and the method reports false.
			fileOutStream = AppEnvironment.CreateUniqueFileStream(ref fileOutputPath, false, isAlphaFlag, isBmpOfsFlag);

			if (fileOutStream == null) {
				return false;
			}

			/***** do yield processing *****/

			retFlag = WriteDataUriHeaderAndEncode(fileInStream, fileOutStream, fileParamString);

			/***** finish *****/

			if (fileInStream != null) {
				// Errors while closing the input are swallowed, so that the output stream still
				// gets closed and the result of the encoding is still returned.
				try {
					fileInStream.Close();
					fileInStream.Dispose();
					fileInStream  = null;
				} catch (Exception exp) {
				}
			}

			if (fileOutStream != null) {
				// On failure the output is truncated to zero before closing, and after closing the
				// file is removed. This avoids leaving a partial data URI on disk.
				if (retFlag == false) {
					fileOutStream.SetLength(0);
				}

				fileOutStream.Flush();
				fileOutStream.Close();
				fileOutStream.Dispose();
				fileOutStream = null;

				if (retFlag == false) {
					AppEnvironment.TryDeleteFile(fileOutputPath);
				}
			}

			/***** return *****/

			return retFlag;
		} catch (Exception exp) {
			/***** abnormal finish *****/

			if (fileInStream != null) {
				try {
					fileInStream.Close();
					fileInStream.Dispose();
					fileInStream  = null;
				} catch (Exception exp2) {
				}
			}

			// Exception path: the output is emptied and deleted. The inner catch still drops the
			// reference and attempts the delete if truncating or closing throws.
			if (fileOutStream != null) {
				try {
					fileOutStream.SetLength(0);
					fileOutStream.Flush();
					fileOutStream.Close();
					fileOutStream.Dispose();
					fileOutStream = null;

					AppEnvironment.TryDeleteFile(fileOutputPath);
				} catch (Exception exp2) {
					fileOutStream = null;

					AppEnvironment.TryDeleteFile(fileOutputPath);
				}
			}

			/***** return with NG *****/

			return false;
		}
	}

	/***** encode binary file && output plain base64 *****/

	public static bool EncodeFileToBase64(string fileInputPath, ref string fileOutputPath, bool isAlphaFlag, bool isBmpOfsFlag)
	{
		FileStream fileInStream = null, fileOutStream = null;
		bool       retFlag;

		if (fileInputPath == null || fileInputPath == string.Empty) {
			throw new InvalidArgumentException();
		}

		if (fileOutputPath == null || fileOutputPath == string.Empty) {
			throw new InvalidArgumentException();
		}

		try {
			/***** open files *****/

			fileInStream  = new FileStream( fileInputPath , FileMode.Open , FileAccess.Read );
			// Same open, encode and clean-up sequence as EncodeFileToDataUri, but with no "data:"
			// prefix: the output holds only the Base64 body.
			fileOutStream = AppEnvironment.CreateUniqueFileStream(ref fileOutputPath, false, isAlphaFlag, isBmpOfsFlag);

			if (fileOutStream == null) {
				return false;
			}

			/***** do yield processing *****/

			retFlag = EncodeBase64Stream(fileInStream, fileOutStream);

			/***** finish *****/

			if (fileInStream != null) {
				try {
					fileInStream.Close();
					fileInStream.Dispose();
					fileInStream  = null;
				} catch (Exception exp) {
				}
			}

			// A failed encode leaves no file behind: the output is truncated, closed, and then
			// passed to TryDeleteFile.
			if (fileOutStream != null) {
				if (retFlag == false) {
					fileOutStream.SetLength(0);
				}

				fileOutStream.Flush();
				fileOutStream.Close();
				fileOutStream.Dispose();
				fileOutStream = null;

				if (retFlag == false) {
					AppEnvironment.TryDeleteFile(fileOutputPath);
				}
			}

			/***** return *****/

			return retFlag;
		} catch (Exception exp) {
			/***** abnormal finish *****/

			if (fileInStream != null) {
				try {
					fileInStream.Close();
					fileInStream.Dispose();
					fileInStream  = null;
				} catch (Exception exp2) {
				}
			}

			// Exception path mirrors EncodeFileToDataUri: the output is truncated and deleted, and
			// the method returns false rather than rethrowing.
			if (fileOutStream != null) {
				try {
					fileOutStream.SetLength(0);
					fileOutStream.Flush();
					fileOutStream.Close();
					fileOutStream.Dispose();
					fileOutStream = null;

					AppEnvironment.TryDeleteFile(fileOutputPath);
				} catch (Exception exp2) {
					fileOutStream = null;

					AppEnvironment.TryDeleteFile(fileOutputPath);
				}
			}

			/***** return with NG *****/

			return false;
		}
	}

	/***** write data URI header && encode binary to base64 *****/

	public static bool WriteDataUriHeaderAndEncode(FileStream fileInStream, FileStream fileOutStream, string fileParamString)
	{
		// 1024 bytes is exactly the largest header: 5 bytes for "data:", up to 1011 parameter
		// bytes, and 8 for ";base64,". 5 + 1011 + 8 = 1024, which is why longer parameter strings
		// are rejected below.
		byte[] headerBuf  = new byte[ 1024 ];
		char[] paramChars = null;

		/***** parameter check *****/

		if (fileInStream == null) {
			throw new InvalidArgumentException();
		}

		if (fileInStream.CanRead == false || fileInStream.CanSeek == false) {
			throw new InvalidArgumentException();
		}

		if (fileOutStream == null) {
			throw new InvalidArgumentException();
		}

		if (fileOutStream.CanWrite == false || fileOutStream.CanSeek == false) {
			throw new InvalidArgumentException();
		}

		// The length limit keeps every header write inside headerBuf. For example, a
		// 1012-character parameter would need index 1024 for the final ','.
		if (fileParamString == null || fileParamString.Length == 0 || fileParamString.Length > 1011) {
			throw new InvalidArgumentException();
		}

		/***** main *****/

		try {
			/***** build "data:<param>;base64," header *****/

			headerBuf[ 0 ] = (byte)'d';
			headerBuf[ 1 ] = (byte)'a';
			headerBuf[ 2 ] = (byte)'t';
			headerBuf[ 3 ] = (byte)'a';
			headerBuf[ 4 ] = (byte)':';

			// Each char is narrowed to a byte, so only its low 8 bits are written. The header is
			// therefore correct only for characters below 256.
			paramChars = fileParamString.ToCharArray();

			for (int i = 0; i < fileParamString.Length; i++) {
				headerBuf[ 5 + i ] = (byte)paramChars[ i ];
			}

			// The suffix starts right after the parameter. For "image/png" (9 chars), ';' lands at
			// index 14 and ',' at index 21.
			headerBuf[ fileParamString.Length +  5 ] = (byte)';';
			headerBuf[ fileParamString.Length +  6 ] = (byte)'b';
			headerBuf[ fileParamString.Length +  7 ] = (byte)'a';
			headerBuf[ fileParamString.Length +  8 ] = (byte)'s';
			headerBuf[ fileParamString.Length +  9 ] = (byte)'e';
			headerBuf[ fileParamString.Length + 10 ] = (byte)'6';
			headerBuf[ fileParamString.Length + 11 ] = (byte)'4';
			headerBuf[ fileParamString.Length + 12 ] = (byte)',';

			// The write length is the parameter length plus 13 fixed bytes. For "image/png" that
			// is 22 bytes, "data:image/png;base64,". The body follows straight after.
			fileOutStream.Write( headerBuf , 0 , fileParamString.Length + 13 );

			/***** encode body *****/

			return EncodeBase64Stream(fileInStream, fileOutStream);
		} catch (Exception exp) {
			/***** abnormal finish *****/

			return false;
		}
	}

	/***** encode binary stream to base64 *****/

	public static bool EncodeBase64Stream(FileStream fileInStream, FileStream fileOutStream)
	{
		// 12288 = 3 × 4096 raw bytes, which encode to exactly 4 × 4096 = 16384 characters. A full
		// read therefore always fills whole 3-byte groups with no carry-over.
		byte[] byteBufBin     = new byte[ 12288 ];
		byte[] byteBufBase64  = new byte[ 16384 ];

		int    inNumBytes     = 0;
		int    inPageLen      = 0;
		int    index          = 0;
		int    bitCode        = 0;

		/***** parameter check *****/

		if (fileInStream == null) {
			throw new InvalidArgumentException();
		}

		if (fileInStream.CanRead == false || fileInStream.CanSeek == false) {
			throw new InvalidArgumentException();
		}

		if (fileOutStream == null) {
			throw new InvalidArgumentException();
		}

		if (fileOutStream.CanWrite == false || fileOutStream.CanSeek == false) {
			throw new InvalidArgumentException();
		}

		/***** main *****/

		try {
			// Encoding always starts from the beginning of the input, whatever its current
			// position. A header written earlier to the output stream is unaffected, because only
			// the input is rewound.
			fileInStream.Seek( 0 , SeekOrigin.Begin );

			/***** read from input file && write to output file *****/

			while (true) {
				// The loop has three cases: a full chunk, a partial chunk with at least one
				// complete 3-byte group, and a final 1- or 2-byte tail that needs '=' padding.
				inNumBytes = fileInStream.Read( byteBufBin , 0 , byteBufBin.Length );

				if (inNumBytes <= 0) {
					break;
				}

				// A full chunk is encoded as 4096 complete groups and written as one 16384-byte
				// block.
				if (inNumBytes == byteBufBin.Length) {
					inPageLen = 4096;

					for (index = 0; index < inPageLen; index++) {
						// (index << 1) + index is index × 3, the start of the group. For the bytes
						// 0x4D 0x61 0x6E, bitCode is 0x4D616E.
						bitCode = ((int)byteBufBin[ (index << 1) + index + 0 ] << 16) | ((int)byteBufBin[ (index << 1) + index + 1 ] << 8) | ((int)byteBufBin[ (index << 1) + index + 2 ]);

						// Each output character takes 6 bits, from the top down. 0x4D616E splits
						// into 19, 22, 5 and 46, which the table turns into "TWFu".
						byteBufBase64[ (index << 2) + 0 ] = inCodeConvertTbl64[ (bitCode >> 18) & 0x3f ];
						byteBufBase64[ (index << 2) + 1 ] = inCodeConvertTbl64[ (bitCode >> 12) & 0x3f ];
						byteBufBase64[ (index << 2) + 2 ] = inCodeConvertTbl64[ (bitCode >>  6) & 0x3f ];
						byteBufBase64[ (index << 2) + 3 ] = inCodeConvertTbl64[ (bitCode      ) & 0x3f ];
					}

					fileOutStream.Write( byteBufBase64 , 0 , byteBufBase64.Length );
				} else if ((inPageLen = inNumBytes / 3) > 0) {
					// A short read encodes only its whole groups. For example, 10 bytes gives
					// inPageLen 3, so 9 bytes become 12 characters and 1 byte is left over.
					for (index = 0; index < inPageLen; index++) {
						bitCode = ((int)byteBufBin[ (index << 1) + index + 0 ] << 16) | ((int)byteBufBin[ (index << 1) + index + 1 ] << 8) | ((int)byteBufBin[ (index << 1) + index + 2 ]);

						byteBufBase64[ (index << 2) + 0 ] = inCodeConvertTbl64[ (bitCode >> 18) & 0x3f ];
						byteBufBase64[ (index << 2) + 1 ] = inCodeConvertTbl64[ (bitCode >> 12) & 0x3f ];
						byteBufBase64[ (index << 2) + 2 ] = inCodeConvertTbl64[ (bitCode >>  6) & 0x3f ];
						byteBufBase64[ (index << 2) + 3 ] = inCodeConvertTbl64[ (bitCode      ) & 0x3f ];
					}

					fileOutStream.Write( byteBufBase64 , 0 , inPageLen << 2 );

					/***** step back over remaining bytes for the padded last block *****/

					if (inNumBytes - ((inPageLen << 1) + inPageLen) > 0) {
						// The leftover 1 or 2 bytes are un-read by seeking back. In the 10-byte
						// example the seek is -1, so the next Read returns just that byte and
						// takes the padding branch.
						fileInStream.Seek( ((inPageLen << 1) + inPageLen) - inNumBytes , SeekOrigin.Current );
					}
				} else {
					/***** last block with padding *****/

					if (inNumBytes == 1) {
						// One remaining byte gives two characters plus "==". For 0x4D: 0x4D >> 2 =
						// 19 gives 'T', and (0x4D & 3) << 4 = 16 gives 'Q', so the output is
						// "TQ==".
						byteBufBase64[ 0 ] = inCodeConvertTbl64[ (byteBufBin[ 0 ] >> 2) & 0x3f ];
						byteBufBase64[ 1 ] = inCodeConvertTbl64[ (byteBufBin[ 0 ] & 0x03) << 4 ];
						byteBufBase64[ 2 ] = (byte)'=';
						byteBufBase64[ 3 ] = (byte)'=';
					} else {
						// Two remaining bytes give three characters plus one '='. The second
						// character combines the low 2 bits of the first byte with the high 4 bits
						// of the second byte. The third character uses the second byte's low 4
						// bits shifted left by 2.
						byteBufBase64[ 0 ] = inCodeConvertTbl64[ (byteBufBin[ 0 ] >> 2) & 0x3f ];
						byteBufBase64[ 1 ] = inCodeConvertTbl64[ ((byteBufBin[ 0 ] & 0x03) << 4) | ((byteBufBin[ 1 ] >> 4) & 0x0f) ];
						byteBufBase64[ 2 ] = inCodeConvertTbl64[ (byteBufBin[ 1 ] & 0x0f) << 2 ];
						byteBufBase64[ 3 ] = (byte)'=';
					}

					// The padded group is always the last output, so the loop ends here without
					// another read.
					fileOutStream.Write( byteBufBase64 , 0 , 4 );

					break;
				}
			}

			/***** finish *****/

			fileOutStream.Flush();

			// An empty input returns true after writing nothing, beyond any header already written
			// by the caller.
			return true;
		} catch (Exception exp) {
			/***** abnormal finish *****/

			return false;
		}
	}

	/***** decode base64 file && output original binary *****/

	public static bool DecodeFileFromBase64(string fileInputPath, ref string fileOutputPath, bool isAlphaFlag, bool isBmpOfsFlag)
	{
		FileStream fileInStream = null, fileOutStream = null;
		bool       retFlag;

		// Unlike the encoders, this method checks no arguments before the try block. A bad input
		// path therefore shows up as a caught exception and a false result, not an
		// InvalidArgumentException.
		try {
			/***** open files *****/

			fileInStream  = new FileStream( fileInputPath , FileMode.Open , FileAccess.Read );
			// The output is created exactly as the encoders do, and the same truncate-and-delete
			// clean-up below runs when decoding fails.
			fileOutStream = AppEnvironment.CreateUniqueFileStream(ref fileOutputPath, false, isAlphaFlag, isBmpOfsFlag);

			if (fileOutStream == null) {
				return false;
			}

			/***** do yield processing *****/

			retFlag = DecodeBase64Stream(fileInStream, fileOutStream);

			/***** finish *****/

			if (fileInStream != null) {
				try {
					fileInStream.Close();
					fileInStream.Dispose();
					fileInStream  = null;
				} catch (Exception exp) {
				}
			}

			if (fileOutStream != null) {
				if (retFlag == false) {
					fileOutStream.SetLength(0);
				}

				fileOutStream.Flush();
				fileOutStream.Close();
				fileOutStream.Dispose();
				fileOutStream = null;

				if (retFlag == false) {
					AppEnvironment.TryDeleteFile(fileOutputPath);
				}
			}

			/***** return *****/

			return retFlag;
		} catch (Exception exp) {
			/***** abnormal finish *****/

			if (fileInStream != null) {
				try {
					fileInStream.Close();
					fileInStream.Dispose();
					fileInStream  = null;
				} catch (Exception exp2) {
				}
			}

			if (fileOutStream != null) {
				try {
					fileOutStream.SetLength(0);
					fileOutStream.Flush();
					fileOutStream.Close();
					fileOutStream.Dispose();
					fileOutStream = null;

					AppEnvironment.TryDeleteFile(fileOutputPath);
				} catch (Exception exp2) {
					fileOutStream = null;

					AppEnvironment.TryDeleteFile(fileOutputPath);
				}
			}

			/***** return with NG *****/

			return false;
		}
	}

	/***** convert base64 yield valid binary writing *****/

	public static bool DecodeBase64Stream(FileStream fileInStream, FileStream fileOutStream)
	{
		// 16384 characters decode to at most 12288 bytes, mirroring the encoder's chunk sizes.
		// Reading starts at the input's current position, so a caller can seek past a data URI
		// header first.
		byte[] byteBufBase64  = new byte[ 16384 ];
		byte[] byteBufBin     = new byte[ 12288 ];

		int    inNumBytes     = 0;
		int    inPageLen      = 0;
		int    index          = 0;

		byte   optCode0       = 0;
		byte   optCode1       = 0;
		byte   optCode2       = 0;
		byte   optCode3       = 0;

		/***** parameter check *****/

		if (fileInStream == null) {
			throw new InvalidArgumentException();
		}

		if (fileInStream.CanRead == false || fileInStream.CanSeek == false) {
			throw new InvalidArgumentException();
		}

		if (fileOutStream == null) {
			throw new InvalidArgumentException();
		}

		if (fileOutStream.CanWrite == false || fileOutStream.CanSeek == false) {
			throw new InvalidArgumentException();
		}

		/***** main *****/

		try {
			/***** read from input file && write to output file *****/

			while (true) {
				// Each read is either a full 16384-character chunk, a shorter chunk with at least
				// one 4-character group, or fewer than 4 characters, which is rejected.
				inNumBytes = fileInStream.Read( byteBufBase64 , 0 , byteBufBase64.Length );

				if (inNumBytes <= 0) {
					break;
				}

				/***** modify available area *****/

				if (inNumBytes == byteBufBase64.Length) {
					// A full chunk is decoded as 4096 groups of four characters.
					inPageLen = 4096;

					for (index = 0; index < inPageLen; index++) {
						// Each character goes through the 256-entry table: 0..63 is data, 64 is
						// '=', and 255 is any other byte.
						optCode0 = outCodeConvertTbl128[ (int)byteBufBase64[ (index << 2) + 0 ] ];
						optCode1 = outCodeConvertTbl128[ (int)byteBufBase64[ (index << 2) + 1 ] ];
						optCode2 = outCodeConvertTbl128[ (int)byteBufBase64[ (index << 2) + 2 ] ];
						optCode3 = outCodeConvertTbl128[ (int)byteBufBase64[ (index << 2) + 3 ] ];

						// Only a group with four data characters takes the fast path. A group with
						// any padding or invalid byte goes to the checks below.
						if (optCode0 < (byte)64 && optCode1 < (byte)64 && optCode2 < (byte)64 && optCode3 < (byte)64) {
							// inNumBytes is reused to hold the 24-bit group value. For "TWFu", 19,
							// 22, 5 and 46 rebuild 0x4D616E, which splits back into 0x4D 0x61
							// 0x6E.
							inNumBytes = (((int)optCode0 << 18) | ((int)optCode1 << 12) | ((int)optCode2 << 6) | ((int)optCode3));

							byteBufBin[ (index << 1) + index + 0 ] = (byte)( (inNumBytes >> 16 ) & 0xff );
							byteBufBin[ (index << 1) + index + 1 ] = (byte)( (inNumBytes >>  8 ) & 0xff );
							byteBufBin[ (index << 1) + index + 2 ] = (byte)( (inNumBytes       ) & 0xff );
						} else {
							// Padding or an invalid byte is accepted only in the chunk's last
							// group. Anywhere else the whole decode fails.
							if (index != (inPageLen - 1)) {
								return false;
							}

							// The first two characters of a padded group must be real data,
							// because they always carry at least one output byte.
							if (optCode0 >= (byte)64 || optCode1 >= (byte)64) {
								return false;
							}

							// The "xyz=" form decodes to two bytes. The third character's low 2
							// bits would fall outside those two bytes, so they must be zero.
							if (optCode2 < (byte)64) {
								if (optCode3 != (byte)64) {
									return false;
								}

								if ((optCode2 & 0x03) != 0) {
									return false;
								}

								// The two recovered bytes go into the last group's slot. The write
								// that follows drops the group's third byte.
								byteBufBin[ (index << 1) + index + 0 ] = (byte)( ((int)optCode0 << 2) | ((int)optCode1 >> 4) );
								byteBufBin[ (index << 1) + index + 1 ] = (byte)( (((int)optCode1 & 0x0f) << 4) | ((int)optCode2 >> 2) );

								// A full chunk ending in "xyz=" writes 12288 - 1 = 12287 bytes and
								// returns at once. Any input after this chunk is never read.
								fileOutStream.Write( byteBufBin , 0 , byteBufBin.Length - 1 );

								fileOutStream.Flush();

								return true;
							} else if (optCode2 == (byte)64 && optCode3 == (byte)64) {
								// The "xy==" form decodes to one byte. The second character's low
								// 4 bits would fall outside that byte, so they must be zero. For
								// "TQ==", 16 & 0x0f is 0, and the byte is 19 << 2 | 16 >> 4 =
								// 0x4D.
								if ((optCode1 & 0x0f) != 0) {
									return false;
								}

								byteBufBin[ (index << 1) + index + 0 ] = (byte)( ((int)optCode0 << 2) | ((int)optCode1 >> 4) );

								// A full chunk ending in "xy==" writes 12288 - 2 = 12286 bytes,
								// then returns true.
								fileOutStream.Write( byteBufBin , 0 , byteBufBin.Length - 2 );

								fileOutStream.Flush();

								return true;
							} else {
								return false;
							}
						}
					}

					// A full chunk with no padding is written as 12288 bytes, and reading
					// continues.
					fileOutStream.Write( byteBufBin , 0 , byteBufBin.Length );
				} else if ((inPageLen = inNumBytes >> 2) > 0) {
					// A short chunk decodes inPageLen = inNumBytes / 4 groups, and any 1 to 3
					// trailing characters are not used. For example, 10 characters decode 2 groups
					// into 6 bytes.
					for (index = 0; index < inPageLen; index++) {
						optCode0 = outCodeConvertTbl128[ (int)byteBufBase64[ (index << 2) + 0 ] ];
						optCode1 = outCodeConvertTbl128[ (int)byteBufBase64[ (index << 2) + 1 ] ];
						optCode2 = outCodeConvertTbl128[ (int)byteBufBase64[ (index << 2) + 2 ] ];
						optCode3 = outCodeConvertTbl128[ (int)byteBufBase64[ (index << 2) + 3 ] ];

						// Same group decoding and padding rules as the full-chunk branch, applied
						// to the shorter length.
						if (optCode0 < (byte)64 && optCode1 < (byte)64 && optCode2 < (byte)64 && optCode3 < (byte)64) {
							inNumBytes = (((int)optCode0 << 18) | ((int)optCode1 << 12) | ((int)optCode2 << 6) | ((int)optCode3));

							byteBufBin[ (index << 1) + index + 0 ] = (byte)( (inNumBytes >> 16 ) & 0xff );
							byteBufBin[ (index << 1) + index + 1 ] = (byte)( (inNumBytes >>  8 ) & 0xff );
							byteBufBin[ (index << 1) + index + 2 ] = (byte)( (inNumBytes       ) & 0xff );
						} else {
							// Here too, padding is allowed only in the last group decoded from
							// this chunk.
							if (index != (inPageLen - 1)) {
								return false;
							}

							if (optCode0 >= (byte)64 || optCode1 >= (byte)64) {
								return false;
							}

							if (optCode2 < (byte)64) {
								if (optCode3 != (byte)64) {
									return false;
								}

								if ((optCode2 & 0x03) != 0) {
									return false;
								}

								byteBufBin[ (index << 1) + index + 0 ] = (byte)( ((int)optCode0 << 2) | ((int)optCode1 >> 4) );
								byteBufBin[ (index << 1) + index + 1 ] = (byte)( (((int)optCode1 & 0x0f) << 4) | ((int)optCode2 >> 2) );

								// The output length is 3 bytes per group minus one for "xyz=". For
								// example, 3 groups write 9 - 1 = 8 bytes.
								fileOutStream.Write( byteBufBin , 0 , (inPageLen << 1) + inPageLen - 1 );

								fileOutStream.Flush();

								return true;
							} else if (optCode2 == (byte)64 && optCode3 == (byte)64) {
								if ((optCode1 & 0x0f) != 0) {
									return false;
								}

								byteBufBin[ (index << 1) + index + 0 ] = (byte)( ((int)optCode0 << 2) | ((int)optCode1 >> 4) );

								// For "xy==" two bytes are dropped, so 3 groups write 9 - 2 = 7
								// bytes.
								fileOutStream.Write( byteBufBin , 0 , (inPageLen << 1) + inPageLen - 2 );

								fileOutStream.Flush();

								return true;
							} else {
								return false;
							}
						}
					}

					// No padding was seen, so every decoded group is written: 3 bytes per group.
					fileOutStream.Write( byteBufBin , 0 , (inPageLen << 1) + inPageLen );
				} else {
					// A read that returns 1 to 3 characters cannot form a group, and the decode
					// fails.
					return false;
				}
			}

			/***** finish *****/

			fileOutStream.Flush();

			return true;
		} catch (Exception exp) {
			/***** abnormal finish *****/

			return false;
		}
	}


	/***** read && detect inline object format *****/

	public static bool TryReadDataUriHeader(FileStream fileInStream, ref string fileParamString, ref long objectPosition)
	{
		// Scans forward in 16384-byte windows for "data:" followed by a type from ipFileNameParams
		// and ";base64,". It works by moving the stream position back and forth, so the caller's
		// position changes. On success, objectPosition is the offset just after the comma.
		byte[] buf      = new byte[16384];
		int    numBytes = 0;
		char[] matchChars  = null;
		bool   isMatch  = true;
		int    matchLen = 0;
		bool   isSkipped = false;

		if (fileInStream == null) {
			throw new InvalidArgumentException();
		}

		if (fileInStream.CanRead == false || fileInStream.CanSeek == false) {
			throw new InvalidArgumentException();
		}

		try {
			/***** forward read *****/

			while (true) {
				// Each pass reads from the current position. The seeks below decide where that
				// position is, so the same bytes can be read more than once.
				numBytes = fileInStream.Read( buf , 0 , buf.Length );

				if (numBytes <= 0) {
					return false;
				}

				// A read of 5 bytes or fewer is too short to hold "data:" plus anything after it,
				// so the search ends as not found.
				if (numBytes <= 5) {
					return false;
				}

				isSkipped = false;

				// Only start positions below numBytes - 5 are tried. This keeps the five-byte
				// comparison, and at least one byte after it, inside the bytes just read.
				for (int i = 0; i < numBytes - 5; i++) {
					if (buf[ i + 0 ] != (byte)'d' || buf[ i + 1 ] != (byte)'a' || buf[ i + 2 ] != (byte)'t' || buf[ i + 3 ] != (byte)'a' || buf[ i + 4 ] != (byte)':') {
						continue;
					}

					if (i != 0) {
						// The stream is moved back to the match and re-read, so "data:" sits at
						// buf[0]. The type and suffix can then be checked at fixed offsets from 5.
						fileInStream.Seek( -numBytes + i , SeekOrigin.Current );

						numBytes = fileInStream.Read( buf , 0 , buf.Length );
					}

					// Each registered type is tried in array order against the bytes after
					// "data:".
					for (int scanIndex = 0; scanIndex < ipFileNameParams.Length; scanIndex++) {

						// A type is skipped unless the window holds more than its length plus 8
						// bytes after "data:". This keeps the type and ";base64," checks inside
						// the bytes read.
						if (numBytes - 5 <= (ipFileNameParams[ scanIndex ].Length + 8)) {
							continue;
						}

						matchChars = ipFileNameParams[ scanIndex ].ToCharArray();
						isMatch    = true;

						for (int matchIndex = 0; matchIndex < matchChars.Length; matchIndex++) {
							if (buf[ 5 + matchIndex ] != (byte)matchChars[ matchIndex ]) {
								isMatch = false;
								break;
							}
						}

						if (isMatch == false) {
							continue;
						}

						// matchLen is the type's length. ";base64," is expected immediately after
						// it, at buf[5 + matchLen] through buf[5 + matchLen + 7].
						matchLen = matchChars.Length;

						if (buf[ 5 + matchLen     ] == (byte)';' && buf[ 5 + matchLen + 1 ] == (byte)'b' &&
							buf[ 5 + matchLen + 2 ] == (byte)'a' && buf[ 5 + matchLen + 3 ] == (byte)'s' &&
							buf[ 5 + matchLen + 4 ] == (byte)'e' && buf[ 5 + matchLen + 5 ] == (byte)'6' &&
							buf[ 5 + matchLen + 6 ] == (byte)'4' && buf[ 5 + matchLen + 7 ] == (byte)',') {
							/***** match all && matchEnd *****/

							fileParamString = ipFileNameParams[ scanIndex ];
							// Position - numBytes is the file offset of buf[0]. Adding 5 +
							// matchLen + 8 gives the first Base64 character. For "image/png" at
							// offset 100, this is 100 + 22 = 122.
							objectPosition  = fileInStream.Position - numBytes + 5 + matchLen + 8;

							return true;
						}
					}

					/***** not a registered attribute && move file pointer past it *****/

					fileInStream.Seek( -numBytes + 5 , SeekOrigin.Current );

					// No registered type followed this "data:". The seek above puts the stream at
					// buf[0] + 5, just past the prefix, and the outer loop starts a new window
					// there.
					isSkipped = true;
					break;
				}

				if (isSkipped == false) {
					// No "data:" was found in this window. Stepping back 4 bytes overlaps the next
					// window, so a prefix split across the boundary is read whole next time.
					fileInStream.Seek( -4 , SeekOrigin.Current );
				}
			}
		} catch (Exception exp) {
			// Any stream error during the search is reported as not found. fileParamString and
			// objectPosition are left as they were passed in.
			return false;
		}
	}
}
