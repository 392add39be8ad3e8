/*
 * Decodes or saves images packed into one byte array, where entry i spans EntryLengths[i] bytes
 * from EntryOffsets[i]; subclasses fill all three fields. LoadBitmap wraps an entry's slice in a
 * stream and decodes it, returning null on a decode failure. SaveEntryToFile writes the same slice
 * to disk.
 */
using System;
internal abstract class EmbeddedImageSet {
	protected byte[] ResourceData;
	protected int[] EntryLengths;
	protected int[] EntryOffsets;
	public EmbeddedImageSet() {
	}
	internal System.Drawing.Bitmap LoadBitmap(int index) {
		System.IO.MemoryStream stream = null;
		System.Drawing.Bitmap bitmap = null;

		// Bounds come from EntryLengths here but from EntryOffsets in SaveEntryToFile, so both
		// arrays need one element per entry.
		if (((index < 0) || (index >= EntryLengths.Length))) {
			throw new InvalidArgumentException ();
		}

		try {
			stream = new System.IO.MemoryStream (ResourceData, EntryOffsets [index], EntryLengths [index]);
			if ((stream == null)) {
				return null;
			}

			// GDI+ may keep reading the stream after construction, so it stays open for the
			// bitmap's lifetime; it holds no handle and goes with the bitmap.
			bitmap = new System.Drawing.Bitmap (stream);

			return bitmap;
		} catch (Exception) {
			return null;
		}
	}
	internal System.Drawing.Bitmap LoadLastBitmap() {
		// On an empty set the index is -1, which LoadBitmap rejects with an exception.
		return LoadBitmap ((EntryLengths.Length - 1));
	}
	protected bool SaveEntryToFile(int index, string path, bool skipIfExists) {
		System.IO.FileStream fileStream = null;
		string targetPath = string.Empty;

		if (((index < 0) || (index >= EntryOffsets.Length))) {
			throw new InvalidArgumentException ();
		}

		if (((path == string.Empty) || (path.Length == 0))) {
			throw new InvalidArgumentException ();
		}

		targetPath = path;

		if ((skipIfExists && System.IO.File.Exists (path))) {
			return true;
		}

		try {
			// Up to 15 tries 500 ms apart, about 7.5 seconds in all; with skipIfExists, a file
			// appearing at path meanwhile counts as success.
			for( int attempt = 0; (attempt < 15); attempt++ ) {
				fileStream = AppEnvironment.CreateUniqueFileStream (ref targetPath, false, true, false);
				if ((fileStream != null)) {
					break;
				}

				System.Threading.Thread.Sleep (500);

				if ((skipIfExists && System.IO.File.Exists (path))) {
					return true;
				}
			};

			if ((fileStream == null)) {
				return false;
			}

			// Writes only this entry's slice of the shared array.
			fileStream.Write (ResourceData, EntryOffsets [index], EntryLengths [index]);
			fileStream.Flush ();
			fileStream.Close ();
			fileStream.Dispose ();
			fileStream = null;
			return true;
		} catch (Exception) {
			if ((fileStream != null)) {
				try {
					fileStream.Close ();
					fileStream.Dispose ();
					fileStream = null;
				} catch (Exception) {
					if ((fileStream != null)) {
						try {
							fileStream.Dispose ();
							fileStream = null;
						} catch (Exception) {
							fileStream = null;
						}
					}
				}

			}

			return false;
		}
	}
}
