using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Static holder for runtime, platform, font and folder facts gathered once in the static
/// constructor, plus file, folder and text helpers used across the program.
/// </summary>
internal sealed class AppEnvironment
{
	private const int EsAwayModeRequired = 64;
	private const int EsUserPresent = 4;
	/// <summary>
	/// 0x80000000 does not fit in a signed int, so the cast is unchecked and yields the negative
	/// bit pattern the execution-state call expects.
	/// </summary>
	private const int EsContinuous = unchecked((int)0x80000000);
	private const int EsDisplayRequired = 2;
	private const int EsSystemRequired = 1;
	internal static bool IsShuttingDown = false;
	internal static Cursor WaitCursor;
	internal static int ActiveMode = 0;
	private static volatile int TempFileCounter = 0;
	private static string TempFilePrefix = System.String.Empty;
	internal static int DisplayOption = 0;
	internal static string StartupArgument = System.String.Empty;
	internal static string[] StartupArguments = null;
	internal static string SecondaryArgument = System.String.Empty;
	internal static string PrimaryArgument = System.String.Empty;
	internal static bool IsReadOnlyMode = false;
	internal static bool IsDebugMode = false;
	internal static int HorizontalScrollHeight = 0;
	internal static int VerticalScrollWidth = 0;
	internal static int InitialCapacity = 62;
	internal static int LayoutMetric01 = 300;
	internal static int LayoutMetric02 = 300;
	internal static int LayoutMetric03 = 300;
	internal static int LayoutMetric04 = 300;
	internal static int LayoutMetric05 = 300;
	internal static int LayoutMetric06 = 300;
	internal static int LayoutMetric07 = 300;
	internal static int LayoutMetric08 = 300;
	internal static int LayoutMetric09 = 300;
	internal static int LayoutMetric10 = 300;
	internal static int LayoutMetric11 = 300;
	internal static int LayoutMetric12 = 300;
	internal static int LayoutMetric13 = 300;
	internal static int LayoutMetric14 = 300;
	internal static int LayoutMetric15 = 300;
	internal static int LayoutMetric16 = 300;
	internal static int LayoutMetric17 = 300;
	internal static int LayoutMetric18 = 300;
	internal static int LayoutMetric19 = 300;
	internal static int LayoutMetric20 = 300;
	internal static int LayoutBandE = 300;
	internal static int LayoutBandF = 300;
	internal static int LayoutBandG = 300;
	internal static int LayoutBandH = 300;
	internal static int LayoutBandI = 300;
	internal static int LayoutBandJ = 300;
	internal static int LayoutBandK = 300;
	internal static int LayoutBandL = 300;
	internal static int LayoutBandM = 300;
	internal static int LayoutBandN = 300;
	internal static int LayoutBandO = 600;
	internal static int LayoutBandP = 300;
	internal static int LayoutBandQ = 20;
	internal static int LayoutBandR = 2;
	internal static int LayoutBandS = 6;
	internal static int LayoutBandT = 3;
	internal static int LayoutBandU = 140;
	internal static int LayoutBandV = 150;
	internal static int LayoutBandW = 3;
	internal static int LayoutBandX = 3;
	internal static int LayoutBandY = 4;
	internal static int LayoutBandZ = 3;
	internal static int LayoutMarginA = 147;
	internal static int LayoutMarginB = 10;
	internal static int LayoutMarginC = 10;
	internal static int LayoutMarginD = 10;
	internal static int LayoutMarginE = 10;
	internal static int LayoutMarginF = 250;
	internal static int LayoutMarginG = 250;
	internal static int LayoutMarginH = 221;
	internal static int LayoutMarginI = 250;
	internal static int LayoutMarginJ = 250;
	internal static readonly bool HasSpecialCapability3 = false;
	internal static readonly bool HasSpecialCapability6 = false;
	internal static readonly bool HasSpecialCapability10 = false;
	internal static readonly bool HasLucidaSansFont = false;
	internal static readonly bool HasCourierNewFont = false;
	internal static readonly bool HasDejaVuFont = false;
	private static readonly int LogicalProcessorCount = 1;
	internal static bool IsClrCompatible = true;
	private static readonly int CurrentProcessId = 0;
	private static FolderPathHolder ModuleFilePath = new FolderPathHolder();
	internal static FolderPathHolder AssemblyFolder = new FolderPathHolder();
	internal static FolderPathHolder ProcessFolder = new FolderPathHolder();
	private static readonly int PointerSize = 0;
	internal static readonly string LineTerminator = System.String.Empty;
	internal static readonly bool IsMonoRuntime = false;
	internal static readonly bool IsUnixPlatform = false;
	internal static readonly bool IsHostMismatch = false;
	internal static readonly int TargetClrVersion = 2;
	internal static readonly int HostClrVersion = 2;
	private static volatile int ShutdownState = 0;
	private static readonly bool IsWow64Process = false;
	internal static readonly string DocumentsFolderPath = System.String.Empty;
	internal static readonly string ApplicationDataFolderPath = System.String.Empty;
	internal static readonly string ProgramFilesFolderPath = System.String.Empty;
	internal static readonly string TempFolderPath = System.String.Empty;
	internal static string PendingMessage = System.String.Empty;
	/// <summary>
	/// Shutdown handlers are registered first, so cleanup is hooked before the rest of the probing
	/// runs.
	/// </summary>
	static AppEnvironment()
	{
		string fontName = System.String.Empty;
		int platform = 0;
		float fontSize = 12.0f;
		string folder = System.String.Empty;
		EventHandler shutdownHandler = null;
		int unixLike;
		StringBuilder moduleName;
		Process process = null;
		Font font;

		AppEnvironment.HorizontalScrollHeight = SystemInformation.HorizontalScrollBarHeight;
		AppEnvironment.VerticalScrollWidth = SystemInformation.VerticalScrollBarWidth;

		shutdownHandler = new EventHandler(AppEnvironment.OnShutdownEvent);
		System.AppDomain.CurrentDomain.DomainUnload += shutdownHandler;
		System.AppDomain.CurrentDomain.ProcessExit += shutdownHandler;
		System.Windows.Forms.Application.ApplicationExit += shutdownHandler;
		System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(AppEnvironment.OnUnhandledException);

		AppEnvironment.DocumentsFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\";
		AppEnvironment.ApplicationDataFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic) + "\\";
		AppEnvironment.ProgramFilesFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures) + "\\";
		AppEnvironment.TempFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\";
		AppEnvironment.PointerSize = System.IntPtr.Size;
		AppEnvironment.LineTerminator = System.Environment.NewLine;
		// The Mono.Runtime type only exists when running on Mono.
		AppEnvironment.IsMonoRuntime = ((System.Type.GetType("Mono.Runtime") == null) ? false : true);
		platform = (int)System.Environment.OSVersion.Platform;
		switch (platform)
		{
			case (int)System.PlatformID.Unix:
			case (int)System.PlatformID.MacOSX:
			// The value 128 is checked beside the named Unix and MacOSX values and is treated as
			// Unix-like too.
			case 128:
			{
				unixLike = 1;

				break;
			}
			default:
			{
				unixLike = 0;

				break;
			}
		}
		AppEnvironment.IsUnixPlatform = ((unixLike != 0) ? true : false);
		moduleName = new StringBuilder(256);

		// A zero return means the module name could not be read, and the holder is reset instead
		// of filled.
		if (KernelNative.GetModuleFileNameWWithFallback(System.IntPtr.Zero, moduleName, moduleName.Capacity) == 0)
		{
			AppEnvironment.ModuleFilePath.clear_real_contents();
		}
		else
		{
			AppEnvironment.ModuleFilePath.add_output(moduleName.ToString());
		}
		// Both folder values keep their trailing backslash, because the cut is made after the last
		// separator.
		folder = AppEnvironment.ModuleFilePath.get_real_contents_string().Replace('/', '\\');
		folder = folder.Substring(0, folder.LastIndexOf('\\') + 1);
		AppEnvironment.ProcessFolder.add_output(folder);
		folder = System.Reflection.Assembly.GetEntryAssembly().Location;
		folder = folder.Replace('/', '\\');
		folder = folder.Substring(0, folder.LastIndexOf('\\') + 1);
		AppEnvironment.AssemblyFolder.add_output(folder);
		// The start-time ticks keep temp names from different runs apart. The counter below keeps
		// names apart within this run.
		AppEnvironment.TempFilePrefix = "~" + System.DateTime.Now.Ticks + "~";
		AppEnvironment.TargetClrVersion = 4;
#if MONO
		// This build targets the Mono CLR (the symbol MONO is defined by the build).
		AppEnvironment.IsHostMismatch = true;
#else
		AppEnvironment.IsHostMismatch = false;
#endif
		// Only the leading digit of the runtime version is used. Anything other than 1, 2 or 4
		// maps to 0, which InitializeEnvironment reports as an unknown host.
		if (System.Environment.Version.ToString().StartsWith("4")) AppEnvironment.HostClrVersion = 4;
		else if (System.Environment.Version.ToString().StartsWith("2")) AppEnvironment.HostClrVersion = 2;
		else if (System.Environment.Version.ToString().StartsWith("1")) AppEnvironment.HostClrVersion = 1;
		else AppEnvironment.HostClrVersion = 0;
		AppEnvironment.HasSpecialCapability3 = ((KernelNative.IsProcessorFeaturePresentWithFallback(3) != 0) ? true : false);
		AppEnvironment.HasSpecialCapability6 = ((KernelNative.IsProcessorFeaturePresentWithFallback(6) != 0) ? true : false);
		AppEnvironment.HasSpecialCapability10 = ((KernelNative.IsProcessorFeaturePresentWithFallback(10) != 0) ? true : false);

		fontName = "Courier New";
		// When a font is missing, GDI+ substitutes another one, so a matching Name shows the
		// requested font is installed.
		font = new Font(fontName, fontSize, FontStyle.Regular, GraphicsUnit.Pixel);

		try
		{
			if (font.Name == fontName)
			{
				AppEnvironment.HasCourierNewFont = true;
			}
		}
		finally
		{
			// Each probe font is disposed at once; only the flag is kept.
			if (font != null)
			{
				font.Dispose();
			}
		}

		fontName = "Lucida Sans Typewriter";
		font = new Font(fontName, fontSize, FontStyle.Regular, GraphicsUnit.Pixel);

		try
		{
			if (font.Name == fontName)
			{
				AppEnvironment.HasLucidaSansFont = true;
			}
		}
		finally
		{
			if (font != null)
			{
				font.Dispose();
			}
		}

		fontName = "DejaVu Sans Mono";
		font = new Font(fontName, fontSize, FontStyle.Regular, GraphicsUnit.Pixel);

		try
		{
			if (font.Name == fontName)
			{
				AppEnvironment.HasDejaVuFont = true;
			}
		}
		finally
		{
			if (font != null)
			{
				font.Dispose();
			}
		}

		process = System.Diagnostics.Process.GetCurrentProcess();

		// Reading the Id can throw, and the fallback value 0 then stands for an unknown process.
		try
		{
			AppEnvironment.CurrentProcessId = process.Id;
		}
		catch (System.Exception)
		{
			AppEnvironment.CurrentProcessId = 0;
		}

		AppEnvironment.LogicalProcessorCount = SpinLimiter.ProcessorCount;

		// The WOW64 query is made only in a 32-bit process. If the call fails, the flag is forced
		// to false.
		if (AppEnvironment.PointerSize == 4 && KernelNative.IsWow64ProcessWithFallback(process.Handle, ref AppEnvironment.IsWow64Process) == 0)
		{
			AppEnvironment.IsWow64Process = false;
		}
	}

	internal AppEnvironment()
	{
	}

	internal static byte[] ToUtf8Bytes(string text)
	{
		byte[] bytes;
		System.Text.UTF8Encoding encoding;

		// Null or empty input gives an empty array, and any encoding failure does the same, so an
		// empty result does not by itself mean the input was empty.
		if (text == null || text == System.String.Empty)
		{
			return new byte[0];
		}

		try
		{
			encoding = new System.Text.UTF8Encoding();

			bytes = encoding.GetBytes(text);

			encoding = null;

			return bytes;
		}
		catch (System.Exception)
		{
			return new byte[0];
		}
	}

	internal static byte[] ToCp1252Bytes(string text)
	{
		byte[] bytes;
		System.Text.Encoding encoding;

		if (text == null || text == System.String.Empty)
		{
			return new byte[0];
		}

		try
		{
			// Code page 1252 may be unavailable on some runtimes. That failure also comes back as
			// an empty array.
			encoding = System.Text.Encoding.GetEncoding(1252);

			bytes = encoding.GetBytes(text);

			encoding = null;

			return bytes;
		}
		catch (System.Exception)
		{
			return new byte[0];
		}
	}

	internal static bool TrySetCreationTime(string path, System.DateTime time)
	{
		System.IO.FileInfo info;

		if (path == null)
		{
			throw new InvalidArgumentException();
		}
		if (path == System.String.Empty)
		{
			throw new InvalidArgumentException();
		}

		try
		{
			if (!System.IO.File.Exists(path))
			{
				return false;
			}

			info = new System.IO.FileInfo(path);

			if (info == null)
			{
				return false;
			}

			info.CreationTimeUtc = time;

			return true;
		}
		catch (System.Exception)
		{
			return false;
		}
	}

	internal static bool TrySetLastWriteTime(string path, System.DateTime time)
	{
		System.IO.FileInfo info;

		if (path == null)
		{
			throw new InvalidArgumentException();
		}
		if (path == System.String.Empty)
		{
			throw new InvalidArgumentException();
		}

		try
		{
			if (!System.IO.File.Exists(path))
			{
				return false;
			}

			info = new System.IO.FileInfo(path);

			if (info == null)
			{
				return false;
			}

			info.LastWriteTimeUtc = time;

			return true;
		}
		catch (System.Exception)
		{
			return false;
		}
	}

	internal static bool TrySetLastAccessTime(string path, System.DateTime time)
	{
		System.IO.FileInfo info;

		if (path == null)
		{
			throw new InvalidArgumentException();
		}
		if (path == System.String.Empty)
		{
			throw new InvalidArgumentException();
		}

		try
		{
			if (!System.IO.File.Exists(path))
			{
				return false;
			}

			info = new System.IO.FileInfo(path);

			if (info == null)
			{
				return false;
			}

			info.LastAccessTimeUtc = time;

			return true;
		}
		catch (System.Exception)
		{
			return false;
		}
	}

	internal static bool TryGetCreationTime(string path, ref System.DateTime time)
	{
		System.IO.FileInfo info;

		if (path == null)
		{
			throw new InvalidArgumentException();
		}
		if (path == System.String.Empty)
		{
			throw new InvalidArgumentException();
		}

		try
		{
			if (!System.IO.File.Exists(path))
			{
				return false;
			}

			info = new System.IO.FileInfo(path);

			if (info == null)
			{
				return false;
			}

			// The read returns local time, while the setters above write UTC values.
			time = info.CreationTime;

			// A creation time of 1 January 1601 is the file-time epoch, which appears when no real
			// time is stored. It is reported as failure, even though time has already been
			// overwritten.
			if (time.Year == 1601 && time.Month == 1 && time.Day == 1)
			{
				return false;
			}

			return true;
		}
		catch (System.Exception)
		{
			return false;
		}
	}

	internal static bool IsLeapYear(int year)
	{
		int quarter;
		int remainder;

		// Years before 1582 are rejected, so only the Gregorian rule is applied.
		if (year < 1582)
		{
			throw new InvalidArgumentException();
		}

		// Shifting right then left by 2 clears the low two bits, so remainder is year mod 4 for
		// the allowed non-negative years. For 2024: quarter 506, remainder 0, 2024 % 100 = 24, so
		// it is a leap year. For 1900: remainder 0, % 100 = 0, % 400 = 300, so it is not.
		quarter = year >> 2;

		remainder = year - (quarter << 2);

		if (remainder == 0)
		{
			remainder = year % 100;

			if (remainder != 0)
			{
				return true;
			}

			remainder = year % 400;

			if (remainder != 0)
			{
				return false;
			}

			return true;
		}

		return false;
	}

	internal static FileStream CreateUniqueTempFile(ref string path, string extension, bool readWrite)
	{
		int counter;

		FileStream stream = null;

		if (extension == null || extension == System.String.Empty || !extension.StartsWith("."))
		{
			throw new InvalidArgumentException();
		}

		// This method never returns null. It loops until a file is created and opened with the
		// requested access; if creation keeps failing, it keeps looping.
		while (true)
		{
			try
			{
				// The interlocked increment gives each caller on any thread a distinct number, so
				// two threads never build the same name.
				counter = Interlocked.Increment(ref AppEnvironment.TempFileCounter);
				// Counter 42 with extension ".tmp" gives TempFolderPath + "~<ticks>~_0000042.tmp".
				// Seven digits are padded; larger counters simply grow longer.
				path = AppEnvironment.TempFolderPath + AppEnvironment.TempFilePrefix + "_" + counter.ToString().PadLeft(7, '0') + extension;

				// The existence check only skips obvious clashes. CreateNew below still throws if
				// another process creates the file in between, and the loop then tries the next
				// number.
				if (System.IO.File.Exists(path))
				{
					continue;
				}

				try
				{
					if (readWrite)
					{
						// FileShare.None keeps other openers out until the caller disposes the
						// returned stream.
						stream = new System.IO.FileStream(path, System.IO.FileMode.CreateNew, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
					}
					else
					{
						stream = new System.IO.FileStream(path, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write, System.IO.FileShare.None);
					}

					if (stream == null)
					{
						continue;
					}

					try
					{
						if (readWrite)
						{
							if (!(stream.CanRead && stream.CanWrite))
							{
								stream.Dispose();

								stream = null;

								continue;
							}
						}
						else
						{
							if (!stream.CanWrite)
							{
								stream.Dispose();

								stream = null;

								continue;
							}
						}

						stream.SetLength(0L);

						return stream;
					}
					catch (System.Exception)
					{
						// A stream that was created but could not be truncated is abandoned, and
						// its file is deleted before the next number is tried.
						AppEnvironment.TryDeleteFile(path);

						continue;
					}
				}
				catch (System.Exception)
				{
					continue;
				}
			}
			catch (System.Exception)
			{
			}
		}
	}

	/// <summary>
	/// Creates and closes an empty uniquely named temp file and returns its name through path.
	/// Failure after the file was created deletes it and returns false rather than retrying.
	/// </summary>
	internal static bool TryCreateEmptyTempFile(ref string path, string extension)
	{
		int counter;

		FileStream stream = null;

		if (extension == null || extension == System.String.Empty || !extension.StartsWith("."))
		{
			throw new InvalidArgumentException();
		}

		while (true)
		{
			try
			{
				counter = Interlocked.Increment(ref AppEnvironment.TempFileCounter);
				path = AppEnvironment.TempFolderPath + AppEnvironment.TempFilePrefix + "_" + counter.ToString().PadLeft(7, '0') + extension;

				if (System.IO.File.Exists(path))
				{
					continue;
				}

				try
				{
					stream = new System.IO.FileStream(path, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write, System.IO.FileShare.None);

					if (stream == null)
					{
						continue;
					}

					try
					{
						if (stream.CanWrite == false)
						{
							stream.Dispose();

							stream = null;

							continue;
						}

						stream.SetLength(0L);

						stream.Flush();

						stream.Close();

						stream.Dispose();

						stream = null;

						return true;
					}
					catch (System.Exception)
					{
						AppEnvironment.TryDeleteFile(path);

						return false;
					}
				}
				catch (System.Exception)
				{
					continue;
				}
			}
			catch (System.Exception)
			{
			}
		}
	}

	/// <summary>
	/// Only reserves a name that does not exist now. No file is created, so another process can
	/// still take the name before the caller uses it.
	/// </summary>
	internal static void GenerateUniqueTempName(ref string path, string extension)
	{
		int counter;

		if (extension == null || extension == System.String.Empty || !extension.StartsWith("."))
		{
			throw new InvalidArgumentException();
		}

		do
		{
			counter = Interlocked.Increment(ref AppEnvironment.TempFileCounter);
			path = AppEnvironment.TempFolderPath + AppEnvironment.TempFilePrefix + "_" + counter.ToString().PadLeft(7, '0') + extension;
		}
		while (System.IO.File.Exists(path));
	}

	internal static bool TryCopyFile(string source, ref string target, bool overwrite, bool makeUnique)
	{
		System.IO.FileStream input;
		System.IO.FileStream output;
		int read;
		byte[] buffer;

		input = AppEnvironment.OpenFileForRead(source);
		if (input == null)
		{
			return false;
		}

		// The target may be renamed by CreateUniqueFileStream, so the caller gets the final name
		// back through target.
		output = AppEnvironment.CreateUniqueFileStream(ref target, false, overwrite, makeUnique);
		if (output == null)
		{
			try
			{
				input.Close();
				input.Dispose();

				input = null;
			}
			catch (System.Exception)
			{
			}

			return false;
		}

		try
		{
			buffer = new byte[16384];

			// Reading restarts at offset 0, so the whole source is copied in 16 KB blocks.
			input.Seek(0L, System.IO.SeekOrigin.Begin);

			while (0 < (read = input.Read(buffer, 0, buffer.Length)))
			{
				output.Write(buffer, 0, read);
			}

			try
			{
				input.Close();
				input.Dispose();

				input = null;
			}
			catch (System.Exception)
			{
			}

			try
			{
				output.Flush();
				output.Close();
				output.Dispose();

				output = null;
			}
			catch (System.Exception)
			{
			}

			return true;
		}
		catch (System.Exception)
		{
			try
			{
				input.Close();
				input.Dispose();

				input = null;
			}
			catch (System.Exception)
			{
				input = null;
			}

			try
			{
				// On a failed copy, the partly written target is cut to zero length but not
				// deleted.
				output.SetLength(0L);

				output.Flush();
				output.Close();
				output.Dispose();

				output = null;
			}
			catch (System.Exception)
			{
				try
				{
					output.Close();
					output.Dispose();

					output = null;
				}
				catch (System.Exception)
				{
					output = null;
				}
			}

			return false;
		}
	}

	internal static bool TryMoveFile(string source, ref string target, bool overwrite, bool makeUnique)
	{
		bool copied;

		copied = AppEnvironment.TryCopyFile(source, ref target, overwrite, makeUnique);
		if (copied)
		{
			// The source is deleted only after a full copy. A failed delete is not reported, so
			// true can leave both files present.
			AppEnvironment.TryDeleteFile(source);
		}

		return copied;
	}

	/// <summary>
	/// Returns an empty stream opened for writing (or read/write). The caller owns it and must
	/// dispose it.
	/// </summary>
	internal static FileStream CreateUniqueFileStream(ref string path, bool readWrite, bool overwrite, bool makeUnique)
	{
		string baseName;

		string extension;
		int suffix = 0;
		System.IO.FileStream stream = null;

		// The path must contain a dot that is neither its first nor its last character. For
		// example, "a.txt" passes, while ".txt" and "a." throw.
		if (path == null || path == System.String.Empty || path.LastIndexOf(".") <= 0 || path.LastIndexOf(".") == path.Length - 1)
		{
			throw new InvalidArgumentException();
		}

		baseName = path.Substring(0, path.LastIndexOf("."));

		extension = path.Substring(path.LastIndexOf(".") + 1, path.Length - (path.LastIndexOf(".") + 1));

		try
		{
			path = baseName + "." + extension;

			// With overwrite, an existing file is opened and cut to zero length instead of being
			// replaced, and makeUnique is never consulted.
			if (overwrite)
			{
				try
				{
					if (readWrite)
					{
						stream = new System.IO.FileStream(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
					}
					else
					{
						stream = new System.IO.FileStream(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
					}

					if (stream != null)
					{
						stream.SetLength(0L);

						return stream;
					}
					else
					{
						return null;
					}
				}
				catch (System.Exception)
				{
					if (stream != null)
					{
						try
						{
							stream.SetLength(0L);

							stream.Flush();
							stream.Close();
							stream.Dispose();

							stream = null;

							AppEnvironment.TryDeleteFile(path);
						}
						catch (System.Exception)
						{
							stream = null;

							AppEnvironment.TryDeleteFile(path);
						}
					}

					return null;
				}
			}

			if (!System.IO.File.Exists(path))
			{
				try
				{
					if (readWrite)
					{
						stream = new System.IO.FileStream(path, System.IO.FileMode.CreateNew, System.IO.FileAccess.ReadWrite);
					}
					else
					{
						stream = new System.IO.FileStream(path, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write);
					}

					if (stream != null)
					{
						stream.SetLength(0L);

						return stream;
					}
				}
				catch (System.Exception)
				{
					if (stream != null)
					{
						try
						{
							stream.SetLength(0L);

							stream.Flush();
							stream.Close();
							stream.Dispose();

							stream = null;

							AppEnvironment.TryDeleteFile(path);
						}
						catch (System.Exception)
						{
							stream = null;

							AppEnvironment.TryDeleteFile(path);
						}
					}
				}
			}

			// Without makeUnique, an existing target yields null. The same happens if creating a
			// new file failed.
			if (!makeUnique)
			{
				return null;
			}
		}
		catch (System.Exception)
		{
		}

		// This loop ends when a file is created, or returns null when a creation fails and no
		// file of that name exists, as happens when the folder is missing or not writable.
		while (true)
		{
			try
			{
				// Unique names count from zero: "report.txt" becomes "report (0000000).txt", then
				// "report (0000001).txt", and so on. The chosen name is returned through path.
				path = baseName + " (" + suffix.ToString().PadLeft(7, '0') + ")." + extension;

				if (System.IO.File.Exists(path))
				{
					++suffix;

					continue;
				}

				try
				{
					if (readWrite)
					{
						stream = new System.IO.FileStream(path, System.IO.FileMode.CreateNew, System.IO.FileAccess.ReadWrite);
					}
					else
					{
						stream = new System.IO.FileStream(path, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write);
					}

					if (stream == null)
					{
						++suffix;

						continue;
					}
					else
					{
						stream.SetLength(0L);

						return stream;
					}
				}
				catch (System.Exception)
				{
					if (stream == null && !System.IO.File.Exists(path))
					{
						return null;
					}

					if (stream != null)
					{
						try
						{
							stream.SetLength(0L);

							stream.Flush();
							stream.Close();
							stream.Dispose();

							stream = null;

							AppEnvironment.TryDeleteFile(path);
						}
						catch (System.Exception)
						{
							stream = null;

							AppEnvironment.TryDeleteFile(path);
						}
					}

					++suffix;

					continue;
				}
			}
			catch (System.Exception)
			{
				if (stream != null)
				{
					try
					{
						stream.SetLength(0L);

						stream.Flush();
						stream.Close();
						stream.Dispose();

						stream = null;

						AppEnvironment.TryDeleteFile(path);
					}
					catch (System.Exception)
					{
						stream = null;

						AppEnvironment.TryDeleteFile(path);
					}
				}

				++suffix;
			}
		}
	}

	internal static bool TryTruncateFile(ref string path, bool readWrite, bool overwrite, bool makeUnique)
	{
		System.IO.FileStream stream;

		stream = AppEnvironment.CreateUniqueFileStream(ref path, readWrite, overwrite, makeUnique);
		if (stream == null)
		{
			return false;
		}

		try
		{
			stream.SetLength(0L);

			stream.Flush();
			stream.Close();
			stream.Dispose();

			stream = null;
		}
		catch (System.Exception)
		{
			stream = null;
		}

		return true;
	}

	internal static string DecodeCp1252(byte[] data, int offset, int count)
	{
		string text;

		System.IO.MemoryStream memory;
		System.IO.StreamReader reader;

		text = System.String.Empty;

		memory = null;
		reader = null;

		if (data == null || data.Length == 0)
		{
			throw new InvalidArgumentException();
		}

		// The offset must fall inside the array even when count is 0. An empty array always
		// throws.
		if (offset < 0 || offset >= data.Length)
		{
			throw new InvalidArgumentException();
		}

		if (count < 0 || offset + count > data.Length)
		{
			throw new InvalidArgumentException();
		}

		if (count == 0)
		{
			return System.String.Empty;
		}

		try
		{
			memory = new System.IO.MemoryStream(data, offset, count);

			memory.Position = 0L;

			// Detection is off, so a byte-order mark does not switch the decoding away from code
			// page 1252.
			reader = new System.IO.StreamReader(memory, System.Text.Encoding.GetEncoding(1252), false);

			text = reader.ReadToEnd();

			reader.Dispose();

			reader = null;
			memory = null;

			return text;
		}
		catch (System.Exception)
		{
			reader = null;
			memory = null;

			// Decoding errors give an empty string, the same result as a zero count.
			return System.String.Empty;
		}
	}

	internal static FileStream OpenFileForRead(string path)
	{
		System.IO.FileStream stream;

		if (path == null || path == System.String.Empty)
		{
			throw new InvalidArgumentException();
		}

		if (!System.IO.File.Exists(path))
		{
			return null;
		}

		// The loop repeats only when the open returns null without throwing. Any exception returns
		// null at once, so at most four attempts are made.
		for (int attempt = 1; attempt < 5; ++attempt)
		{
			stream = null;

			try
			{
				// The stream is opened for reading only, and the caller must dispose it.
				stream = System.IO.File.OpenRead(path);
			}
			catch (System.Exception)
			{
				return null;
			}

			if (stream != null)
			{
				return stream;
			}

			ThreadYielder.Wait(0);
		}

		return null;
	}

	internal static FileStream OpenFileForWrite(string path)
	{
		System.IO.FileStream stream;

		if (path == null || path == System.String.Empty)
		{
			throw new InvalidArgumentException();
		}

		if (!System.IO.File.Exists(path))
		{
			return null;
		}

		for (int attempt = 1; attempt < 5; ++attempt)
		{
			stream = null;

			try
			{
				// The file must already exist; this never creates it. The stream is opened
				// read/write and the caller must dispose it.
				stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite);
			}
			catch (System.Exception)
			{
				return null;
			}

			if (stream != null)
			{
				return stream;
			}

			ThreadYielder.Wait(0);
		}

		return null;
	}

	internal static System.Diagnostics.Process StartProcessAndWait(System.Diagnostics.ProcessStartInfo startInfo)
	{
		System.Diagnostics.Process process;

		if (startInfo == null)
		{
			throw new InvalidArgumentException();
		}

		process = null;

		try
		{
			process = System.Diagnostics.Process.Start(startInfo);

			// The process is polled with a yield between checks, so this blocks the calling thread
			// until the process exits. Any failure, including a failed start, returns null.
			while (true)
			{
				if (process.HasExited)
				{
					return process;
				}

				ThreadYielder.Wait(0);
			}
		}
		catch (System.Exception)
		{
			return null;
		}
	}

	internal static void TryDeleteFile(string path)
	{
		if (path == null || path == System.String.Empty)
		{
			throw new InvalidArgumentException();
		}

		try
		{
			if (System.IO.File.Exists(path))
			{
				// Up to ten delete attempts are made, yielding after each one. The loop stops as
				// soon as the file is gone. Errors are swallowed, so the caller cannot tell
				// whether the delete worked.
				for (int attempt = 0; attempt < 10; ++attempt)
				{
					if (System.IO.File.Exists(path))
					{
						try
						{
							System.IO.File.Delete(path);

							ThreadYielder.Wait(0);

							continue;
						}
						catch (System.Exception)
						{
							continue;
						}
					}
					else
					{
						break;
					}
				}
			}
		}
		catch (System.Exception)
		{
		}
	}

	/// <summary>
	/// The keys and descriptions arrays are index-aligned, 38 entries each. Keep them in step when
	/// editing either one.
	/// </summary>
	private static string[] GetShortcutKeys()
	{
		string[] keys = new string[38];

		keys[0] = "Alt+F4";
		keys[1] = "F8";
		keys[2] = "F9";
		keys[3] = "F10";
		keys[4] = "F11";
		keys[5] = "F12";
		keys[6] = "Alt+Home";
		keys[7] = "Alt+UpArrow";
		keys[8] = "Alt+DownArrow";
		keys[9] = "Alt+End";
		keys[10] = "Esc";
		keys[11] = "Ctrl+Return";
		keys[12] = "Ctrl+Home";
		keys[13] = "Ctrl+LeftArrow";
		keys[14] = "Ctrl+RightArrow";
		keys[15] = "Ctrl+End";
		keys[16] = "Ctrl+A";
		keys[17] = "Ctrl+B";
		keys[18] = "Ctrl+C";
		keys[19] = "Ctrl+C";
		keys[20] = "Ctrl+C";
		keys[21] = "Ctrl+D";
		keys[22] = "Ctrl+Delete";
		keys[23] = "Ctrl+E";
		keys[24] = "Ctrl+N";
		keys[25] = "Ctrl+N";
		keys[26] = "Ctrl+O";
		keys[27] = "Ctrl+O";
		keys[28] = "Ctrl+P";
		keys[29] = "Ctrl+P";
		keys[30] = "Ctrl+R";
		keys[31] = "Ctrl+S";
		keys[32] = "Ctrl+S";
		keys[33] = "Ctrl+S";
		keys[34] = "Ctrl+U";
		keys[35] = "Ctrl+U";
		keys[36] = "Ctrl+V";
		keys[37] = "Ctrl+Y";

		return keys;
	}

	private static string[] GetShortcutDescriptions()
	{
		string[] descriptions = new string[38];

		descriptions[0] = "exit the program;";
		descriptions[1] = "toggle the maximization of the output bubble that is the first one found to be both unminimized and capable of being inflated, so that it either occupies all the program's window area or is setup in a normal way, so that all the other bubbles configured to be shown are correctly displayed;";
		descriptions[2] = "toggle the visibility of the column of settings' bubbles;";
		descriptions[3] = "toggle the side of the column of settings' bubbles;";
		descriptions[4] = "toggle the maximization of the program's window;";
		descriptions[5] = "scrolls through all the 10 possible display settings, in a round robin way. These display settings can be directly setup by use of the shortcut keys F8, F9, F10, and F11;";
		descriptions[6] = "travel to the bubble that is characterized by being both the leftmost and the topmost bubble being displayed;";
		descriptions[7] = "travel to the previous bubble (the bubble above the active one or, if such a bubble does not exist, to the bottommost bubble on the column of bubbles on the left of the column of bubbles that contains the active bubble);";
		descriptions[8] = "travel to the following bubble (the bubble below the active one or, if such a bubble does not exist, to the topmost bubble on the column of bubbles on the right of the column of bubbles that contains the active bubble);";
		descriptions[9] = "travel to the bubble that is characterized by being both the rightmost and the bottommost bubble being displayed;";
		descriptions[10] = "when the two standard menus (the micro and the settings ones) are not being shown, configure the interface so that they are shown;";
		descriptions[11] = "toggle the minimization of the active bubble;";
		descriptions[12] = "if the active bubble is non-minimized and contains a button with the label '<<' that is enabled, then a click is simulated on this button; this button is used to travel to the first item of a list, which is in accordance with the context that characterizes that moment in time;";
		descriptions[13] = "if the active bubble is non-minimized and contains a button with the label '<' that is enabled, then a click is simulated on this button; this button is used to travel to the previous item of a list, which is in accordance with the context that characterizes that moment in time;";
		descriptions[14] = "if the active bubble is non-minimized and contains a button with the label '>' that is enabled, then a click is simulated on this button; this button is used to travel to the following item of a list, which is in accordance with the context that characterizes that moment in time;";
		descriptions[15] = "if the active bubble is non-minimized and contains a button with the label '>>' that is enabled, then a click is simulated on this button; this button is used to travel to the last item of a list, which is in accordance with the context that characterizes that moment in time;";
		descriptions[16] = "if the active bubble is non-minimized and contains a button with the label 'apply' that is enabled, then a click is simulated on this button; this button is used to apply some changes, in accordance with the context that characterizes that moment in time;";
		descriptions[17] = "if the active bubble is non-minimized and contains a button with the label 'browse' that is enabled, then a click is simulated on this button; this button is used to select either the source or the target folder to be used, in accordance with the context that characterizes that moment in time;";
		descriptions[18] = "if the active bubble is non-minimized and contains a button with the label 'cancel' that is enabled, then a click is simulated on this button; this button is used to cancel some planned operation, in accordance with the context that characterizes that moment in time;";
		descriptions[19] = "if the active bubble is non-minimized and contains a button with the label 'clean' that is enabled, then a click is simulated on this button; this button is used to clean the results of some operation, so that one can start a new one, in accordance with the context that characterizes that moment in time;";
		descriptions[20] = "if the active bubble is non-minimized and contains a button with the label 'copy' that is enabled, then a click is simulated on this button; this button is used to copy some information to the clipboard, in accordance with the context that characterizes that moment in time;";
		descriptions[21] = "if the active bubble is non-minimized and contains a button with the label 'delete' that is enabled, then a click is simulated on this button; this button is used to delete the current item, in accordance with the context that characterizes that moment in time;";
		descriptions[22] = "if the active bubble is non-minimized and contains a button with the label 'delete' that is enabled, then a click is simulated on this button; this button is used to delete the current item, in accordance with the context that characterizes that moment in time;";
		descriptions[23] = "if the active bubble is non-minimized and contains a button with the label 'edit' that is enabled, then a click is simulated on this button; this button is used to edit some info, in accordance with the context that characterizes that moment in time;";
		descriptions[24] = "if the active bubble is non-minimized and contains a button with the label 'no' that is enabled, then a click is simulated on this button; this button is used to give a negative answer to a question asked by the program, in accordance with the context that characterizes that moment in time;";
		descriptions[25] = "if the active bubble is non-minimized and contains a button with the label 'save as' that is enabled, then a click is simulated on this button; this button is used to save some information (save as new) in a file that must be selected by the user, in accordance with the context that characterizes that moment in time;";
		descriptions[26] = "if the active bubble is non-minimized and contains a button with the label 'ok' that is enabled, then a click is simulated on this button; this button is used to confirm that the information presented by the program at that moment has been read;";
		descriptions[27] = "if the active bubble is non-minimized and contains a button with the label 'open' that is enabled, then a click is simulated on this button; this button is used to select a specific file to be openned, in accordance with the context that characterizes that moment in time;";
		descriptions[28] = "if the active bubble is non-minimized and contains a button with the label 'paste' that is enabled, then a click is simulated on this button; this button is used to paste some information from the clipboard, in accordance with the context that characterizes that moment in time;";
		descriptions[29] = "if the active bubble is non-minimized and contains a button with the label 'pause' that is enabled, then a click is simulated on this button; this button is used to pause some ongoing operation, in accordance with the context that characterizes that moment in time;";
		descriptions[30] = "if the active bubble is non-minimized and contains a button with the label 'reset' that is enabled, then a click is simulated on this button; this button is used to reset the settings associated with the active bubble to the ones that are setup for it by default;";
		descriptions[31] = "if the active bubble is non-minimized and contains a button with the label 'start' that is enabled, then a click is simulated on this button; this button is used to start some operation, in accordance with the context that characterizes that moment in time;";
		descriptions[32] = "if the active bubble is non-minimized and contains a button with the label 'stop' that is enabled, then a click is simulated on this button; this button is used to stop some ongiong operation, in accordance with the context that characterizes that moment in time;";
		descriptions[33] = "if the active bubble is non-minimized and contains a button with the label 'save' that is enabled, then a click is simulated on this button; this button is used to save some information (save over) over the information on the original file, in accordance with the context that characterizes that moment in time;";
		descriptions[34] = "if the active bubble is non-minimized and contains a button with the label 'update' that is enabled, then a click is simulated on this button; this button is used to update some info, in accordance with the context that characterizes that moment in time;";
		descriptions[35] = "if the active bubble is non-minimized and contains a button with the label 'unlist' that is enabled, then a click is simulated on this button; this button is used to unlist an item from some list, which is in accordance with the context that characterizes that moment in time;";
		descriptions[36] = "if the active bubble is non-minimized and contains a button with the label 'paste' that is enabled, then a click is simulated on this button; this button is used to paste some information from the clipboard, in accordance with the context that characterizes that moment in time;";
		descriptions[37] = "if the active bubble is non-minimized and contains a button with the label 'yes' that is enabled, then a click is simulated on this button; this button is used to give a positive answer to a question asked by the program, in accordance with the context that characterizes that moment in time;";

		return descriptions;
	}

	internal static string[] WrapText(string text, int width)
	{
		string[] lines;

		int position;
		int count;
		string chunk;
		string next;

		if (text == null)
		{
			throw new InvalidArgumentException();
		}

		// Widths below 20 are rejected. Text of length width or less comes back as a single line
		// unchanged.
		if (width < 20)
		{
			throw new InvalidArgumentException();
		}

		if (text == System.String.Empty)
		{
			lines = new string[1];

			lines[0] = System.String.Empty;

			return lines;
		}

		if (text.Length <= width)
		{
			lines = new string[1];

			lines[0] = text;

			return lines;
		}

		position = 0;
		count = 0;

		// WrapText makes two passes that must stay identical. This first pass only counts the
		// lines, and the second fills an array of exactly that size. Any change here must be
		// repeated in the second loop, or the second pass will overrun the array.
		while (position + width < text.Length)
		{
			chunk = text.Substring(position, width);
			next = text.Substring(position + width, 1);

			if (next.CompareTo(" ") == 0)
			{
				if (chunk.LastIndexOf(" ") == -1)
				{
					// A window with no space at all is cut hard at exactly width characters.
					++count;

					position += width;
				}
				else
				{
					++count;

					// The break falls after the last space inside the window, and that space stays
					// at the end of the line. With width 20, "aaaa bbbb cccc dddd eeee" gives
					// "aaaa bbbb cccc dddd " and then "eeee".
					position += chunk.LastIndexOf(" ") + 1;
				}
			}
			else
			{
				if (chunk.LastIndexOf(" ") == -1)
				{
					++count;

					position += width;
				}
				else
				{
					++count;

					position += chunk.LastIndexOf(" ") + 1;
				}
			}
		}

		++count;

		lines = new string[count];

		position = 0;
		count = 0;

		while (position + width < text.Length)
		{
			chunk = text.Substring(position, width);
			next = text.Substring(position + width, 1);

			if (next.CompareTo(" ") == 0)
			{
				if (chunk.LastIndexOf(" ") == -1)
				{
					lines[count++] = chunk;

					position += width;
				}
				else
				{
					lines[count++] = chunk.Substring(0, chunk.LastIndexOf(" ") + 1);

					position += chunk.LastIndexOf(" ") + 1;
				}
			}
			else
			{
				if (chunk.LastIndexOf(" ") == -1)
				{
					lines[count++] = chunk;

					position += width;
				}
				else
				{
					lines[count++] = chunk.Substring(0, chunk.LastIndexOf(" ") + 1);

					position += chunk.LastIndexOf(" ") + 1;
				}
			}
		}

		// Whatever remains after the last break becomes the final line, so the result is never
		// empty.
		lines[count] = text.Substring(position, text.Length - position);

		return lines;
	}

	/// <summary>
	/// Each text is wrapped separately and the lines are joined in order. The input texts are never
	/// merged, so every text starts on a new line.
	/// </summary>
	internal static string[] WrapTextLines(string[] texts, int width)
	{
		string[][] wrapped;
		string[] lines;

		int total;

		if (texts == null || texts.Length == 0)
		{
			throw new InvalidArgumentException();
		}

		if (width < 20)
		{
			throw new InvalidArgumentException();
		}

		for (int i = 0; i < texts.Length; ++i)
		{
			if (texts[i] == null)
			{
				throw new InvalidArgumentException();
			}
		}

		wrapped = new string[texts.Length][];

		total = 0;

		for (int i = 0; i < texts.Length; ++i)
		{
			wrapped[i] = AppEnvironment.WrapText(texts[i], width);

			total += wrapped[i].Length;
		}

		lines = new string[total];

		total = 0;

		for (int i = 0; i < texts.Length; ++i)
		{
			for (int j = 0; j < wrapped[i].Length; ++j)
			{
				lines[total] = wrapped[i][j];

				++total;
			}
		}

		wrapped = null;

		return lines;
	}

	private static void BuildWaitCursor()
	{
		System.IO.MemoryStream memory;

		byte[] buffer = new byte[128];

		memory = null;

		try
		{
			memory = new System.IO.MemoryStream();

			buffer[0] = 0;
			buffer[1] = 0;

			memory.Write(buffer, 0, 2);

			buffer[0] = 2;
			buffer[1] = 0;

			memory.Write(buffer, 0, 2);

			buffer[0] = 1;
			buffer[1] = 0;

			memory.Write(buffer, 0, 2);

			buffer[0] = 32;

			memory.Write(buffer, 0, 1);

			buffer[0] = 32;

			memory.Write(buffer, 0, 1);

			buffer[0] = 0;

			memory.Write(buffer, 0, 1);

			buffer[0] = 0;

			memory.Write(buffer, 0, 1);

			buffer[0] = 0;
			buffer[1] = 0;

			memory.Write(buffer, 0, 2);

			buffer[0] = 0;
			buffer[1] = 0;

			memory.Write(buffer, 0, 2);

			buffer[0] = 48;
			buffer[1] = 1;
			buffer[2] = 0;
			buffer[3] = 0;

			memory.Write(buffer, 0, 4);

			buffer[0] = 22;
			buffer[1] = 0;
			buffer[2] = 0;
			buffer[3] = 0;

			memory.Write(buffer, 0, 4);

			buffer[0] = 40;
			buffer[1] = 0;
			buffer[2] = 0;
			buffer[3] = 0;

			memory.Write(buffer, 0, 4);

			buffer[0] = 32;
			buffer[1] = 0;
			buffer[2] = 0;
			buffer[3] = 0;

			memory.Write(buffer, 0, 4);

			buffer[0] = 64;
			buffer[1] = 0;
			buffer[2] = 0;
			buffer[3] = 0;

			memory.Write(buffer, 0, 4);

			buffer[0] = 1;
			buffer[1] = 0;

			memory.Write(buffer, 0, 2);

			buffer[0] = 1;
			buffer[1] = 0;

			memory.Write(buffer, 0, 2);

			buffer[0] = 0;
			buffer[1] = 0;
			buffer[2] = 0;
			buffer[3] = 0;

			memory.Write(buffer, 0, 4);

			buffer[0] = 128;
			buffer[1] = 0;
			buffer[2] = 0;
			buffer[3] = 0;

			memory.Write(buffer, 0, 4);

			buffer[0] = 0;
			buffer[1] = 0;
			buffer[2] = 0;
			buffer[3] = 0;

			memory.Write(buffer, 0, 4);

			buffer[0] = 0;
			buffer[1] = 0;
			buffer[2] = 0;
			buffer[3] = 0;

			memory.Write(buffer, 0, 4);

			buffer[0] = 2;
			buffer[1] = 0;
			buffer[2] = 0;
			buffer[3] = 0;

			memory.Write(buffer, 0, 4);

			buffer[0] = 2;
			buffer[1] = 0;
			buffer[2] = 0;
			buffer[3] = 0;

			memory.Write(buffer, 0, 4);

			buffer[0] = 0;
			buffer[1] = 0;
			buffer[2] = 0;
			buffer[3] = 0;

			memory.Write(buffer, 0, 4);

			buffer[0] = 255;
			buffer[1] = 255;
			buffer[2] = 255;
			buffer[3] = 0;

			memory.Write(buffer, 0, 4);

			for (int i = 0; i < 128; ++i)
			{
				buffer[i] = 0;
			}

			memory.Write(buffer, 0, 128);

			for (int i = 0; i < 128; ++i) { buffer[i] = 0xFF; }

			memory.Write(buffer, 0, 128);

			memory.Seek(0L, System.IO.SeekOrigin.Begin);

			// The cursor is read from the in-memory image before the stream is disposed. Any
			// failure falls back to Cursors.Default, so WaitCursor is always set afterwards.
			AppEnvironment.WaitCursor = new Cursor(memory);

			memory.Dispose();

			memory = null;
		}
		catch (System.Exception)
		{
			if (memory != null)
			{
				try
				{
					memory.Dispose();

					memory = null;
				}
				catch (System.Exception)
				{
					memory = null;
				}
			}

			AppEnvironment.WaitCursor = Cursors.Default;
		}
	}

	internal static void InitializeEnvironment(string startupArgument, string primaryArgument, string secondaryArgument, string[] startupArguments, bool readOnlyMode, bool debugMode, int activeMode, int displayOption)
	{
		string fatalTail = ", thus, in order to avoid problems, you are prevented from running this application in this environment.\n\nThis is a fatal error!";
		string nonFatalTail = " - no problem is expected, however.\n\nThus, this is a non-fatal error!";
		string monoOnDotNet = "This application targets a mono-project's component (mono-CLR) but is being hosted by a microsoft's one (.NET-CLR)" + fatalTail;
		string dotNetOnMono = "This application targets a microsoft component (.NET-CLR) but is being hosted by a mono-project's one (mono-CLR)" + fatalTail;
		string unknownTarget = "This application is targetting an unknown CLR version" + fatalTail;
		string unknownHost = "This application is being run by an unknown CLR version" + fatalTail;
		string message = null;
		bool compatible = false;

		AppEnvironment.ActiveMode = activeMode;
		AppEnvironment.DisplayOption = displayOption;
		AppEnvironment.StartupArgument = startupArgument;
		AppEnvironment.StartupArguments = startupArguments;
		AppEnvironment.PrimaryArgument = primaryArgument;
		AppEnvironment.SecondaryArgument = secondaryArgument;
		AppEnvironment.IsReadOnlyMode = readOnlyMode;
		AppEnvironment.IsDebugMode = debugMode;

		// Only a matching host and target count as compatible on .NET. Every other pair sets a
		// fatal message and leaves compatible false.
		if (AppEnvironment.IsMonoRuntime == false)
		{
			if (AppEnvironment.IsHostMismatch)
			{
				message = monoOnDotNet;
			}
			else
			{
				switch (AppEnvironment.HostClrVersion)
				{
					case 1:
					{
						switch (AppEnvironment.TargetClrVersion)
						{
							case 1:
							{
								compatible = true;

								break;
							}
							case 2:
							{
								message = "This application targets the (.NET-)CLR 2.x but is being hosted by the (.NET-)CLR 1.x" + fatalTail;

								break;
							}
							case 4:
							{
								message = "This application targets the (.NET-)CLR 4.x but is being hosted by the (.NET-)CLR 1.x" + fatalTail;

								break;
							}
							default:
							{
								message = unknownTarget;

								break;
							}
						}

						break;
					}
					case 2:
					{
						switch (AppEnvironment.TargetClrVersion)
						{
							case 1:
							{
								message = "This application targets the (.NET-)CLR 1.05 but is being hosted by the (.NET-)CLR 2.x" + fatalTail;

								break;
							}
							case 2:
							{
								compatible = true;

								break;
							}
							case 4:
							{
								message = "This application targets the (.NET-)CLR 4.x but is being hosted by the (.NET-)CLR 2.x" + fatalTail;

								break;
							}
							default:
							{
								message = unknownTarget;

								break;
							}
						}

						break;
					}
					case 4:
					{
						switch (AppEnvironment.TargetClrVersion)
						{
							case 1:
							{
								message = "This application targets the (.NET-)CLR 1.x but is being hosted by the (.NET-)CLR 4.x" + fatalTail;

								break;
							}
							case 2:
							{
								message = "This application targets the (.NET-)CLR 2.x but is being hosted by the (.NET-)CLR 4.x" + fatalTail;

								break;
							}
							case 4:
							{
								compatible = true;

								break;
							}
							default:
							{
								message = unknownTarget;

								break;
							}
						}

						break;
					}
					default:
					{
						message = unknownHost;

						break;
					}
				}
			}
		}
		else
		{
			if (!AppEnvironment.IsHostMismatch)
			{
				if (AppEnvironment.HostClrVersion >= 1 && AppEnvironment.HostClrVersion <= 6 && (AppEnvironment.TargetClrVersion == 3 || AppEnvironment.TargetClrVersion == 5 || AppEnvironment.TargetClrVersion == 6))
				{
					message = unknownTarget;
				}
				else
				{
					message = dotNetOnMono;
				}
			}
			else if (AppEnvironment.HostClrVersion < 1 || AppEnvironment.HostClrVersion > 6)
			{
				message = unknownHost;
			}
			else if (AppEnvironment.TargetClrVersion < 1 || AppEnvironment.TargetClrVersion > 6)
			{
				message = unknownTarget;
			}
			else if (AppEnvironment.TargetClrVersion == AppEnvironment.HostClrVersion)
			{
				compatible = true;
			}
			else if ((AppEnvironment.TargetClrVersion == 2 && AppEnvironment.HostClrVersion >= 3) || (AppEnvironment.TargetClrVersion == 4 && AppEnvironment.HostClrVersion >= 5))
			{
				message = "This application targets the (mono-)CLR " + AppEnvironment.TargetClrVersion + ".x but is being hosted by the (mono-)CLR " + AppEnvironment.HostClrVersion + ".x" + nonFatalTail;

				compatible = true;
			}
			else
			{
				message = "This application targets the (mono-)CLR " + AppEnvironment.TargetClrVersion + ".x but is being hosted by the (mono-)CLR " + AppEnvironment.HostClrVersion + ".x" + fatalTail;
			}
		}

		// The message box blocks until it is dismissed. Afterwards only IsClrCompatible tells
		// callers whether to go on.
		if (message != null)
		{
			MessageBox.Show(message, "Warning!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}

		AppEnvironment.IsClrCompatible = compatible;

		// The execution state is reset and the cursor built before the layout values are set. The
		// layout step can throw InvalidStateException.
		AppEnvironment.ApplyBaseWindowStyle();

		AppEnvironment.BuildWaitCursor();

		AppEnvironment.InitializeLayoutDefaults();
	}

	/// <summary>
	/// Overwrites the field initializers with the values used at run time. Several metrics are
	/// copied from LayoutMetric01 or LayoutMarginG, so those two must be assigned before the lines
	/// that read them.
	/// </summary>
	internal static void InitializeLayoutDefaults()
	{
		AppEnvironment.LayoutMetric01 = 365;

		AppEnvironment.LayoutBandU = 147;
		AppEnvironment.LayoutBandV = 200;
		AppEnvironment.LayoutBandW = 5;
		AppEnvironment.LayoutBandX = 5;
		AppEnvironment.LayoutBandY = 8;
		AppEnvironment.LayoutBandQ = 30;
		AppEnvironment.LayoutBandR = 2;
		AppEnvironment.LayoutBandP = AppEnvironment.LayoutMetric01 + 6;
		// With LayoutMetric01 = 365, LayoutBandP is 371, so LayoutBandN = 371 * 2 + 30 + 2 = 774.
		// This is recomputed from the bands set just above, so it must stay after them.
		AppEnvironment.LayoutBandN = (AppEnvironment.LayoutBandP << 1) + AppEnvironment.LayoutBandQ + AppEnvironment.LayoutBandR;
		AppEnvironment.LayoutBandO = 600;

		// Invariant: LayoutMetric01 must equal the sum of bands U, V, W, X and Y, so 365 = 147 +
		// 200 + 5 + 5 + 8. If any of these values change, the others must be adjusted to match, or
		// startup throws InvalidStateException.
		if (AppEnvironment.LayoutMetric01 != AppEnvironment.LayoutBandU + AppEnvironment.LayoutBandV + AppEnvironment.LayoutBandW + AppEnvironment.LayoutBandX + AppEnvironment.LayoutBandY)
		{
			throw new InvalidStateException();
		}

		AppEnvironment.LayoutBandZ = AppEnvironment.LayoutBandW;
		// LayoutMarginA = 5 + 147 + 8 = 160, using the band values set at the top of this method.
		AppEnvironment.LayoutMarginA = AppEnvironment.LayoutBandW + AppEnvironment.LayoutBandU + AppEnvironment.LayoutBandY;

		AppEnvironment.LayoutBandZ = AppEnvironment.LayoutBandW;
		AppEnvironment.LayoutMarginA = AppEnvironment.LayoutBandW + AppEnvironment.LayoutBandU + AppEnvironment.LayoutBandY;
		AppEnvironment.LayoutMarginB = 9;
		AppEnvironment.LayoutMarginC = 6;
		AppEnvironment.LayoutMarginD = 16;
		AppEnvironment.LayoutMarginE = 9;
		AppEnvironment.LayoutMarginF = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutMarginG = 300;
		AppEnvironment.LayoutMarginJ = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutMarginI = 300;
		AppEnvironment.LayoutMetric02 = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutMetric16 = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutMetric03 = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutMetric17 = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutMetric12 = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutMetric19 = AppEnvironment.LayoutMarginG;
		AppEnvironment.LayoutMetric04 = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutMetric18 = AppEnvironment.LayoutMarginG;
		AppEnvironment.LayoutMetric10 = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutBandJ = AppEnvironment.LayoutMarginG;
		AppEnvironment.LayoutMetric05 = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutBandE = 420;
		AppEnvironment.LayoutMetric08 = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutBandH = 420;
		AppEnvironment.LayoutMetric11 = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutBandK = 480;
		AppEnvironment.LayoutMetric09 = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutBandI = 500;
		AppEnvironment.LayoutMetric06 = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutBandF = 500;
		AppEnvironment.LayoutMetric13 = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutMetric20 = 500;
		AppEnvironment.LayoutMetric14 = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutBandL = 500;
		AppEnvironment.LayoutMetric15 = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutBandM = 500;
		AppEnvironment.LayoutMetric07 = AppEnvironment.LayoutMetric01;
		AppEnvironment.LayoutBandG = 500;
	}

	internal static void ApplyPlatformWindowStyle()
	{
		if (Environment.OSVersion.Version.Major >= 6)
		{
			// The continuous flag keeps the requested state in force until the next call. On major
			// version 6 and above, the away-mode flag is used in place of the user-present flag of
			// older systems.
			KernelNative.SetThreadExecutionStateWithFallback(AppEnvironment.EsContinuous | AppEnvironment.EsAwayModeRequired | AppEnvironment.EsSystemRequired);
		}
		else
		{
			KernelNative.SetThreadExecutionStateWithFallback(AppEnvironment.EsContinuous | AppEnvironment.EsUserPresent | AppEnvironment.EsSystemRequired);
		}
	}

	internal static void ApplyPlatformWindowStyleAlt()
	{
		if (Environment.OSVersion.Version.Major >= 6)
		{
			// Same as the method above, plus the display-required flag, which also keeps the
			// screen on.
			KernelNative.SetThreadExecutionStateWithFallback(AppEnvironment.EsContinuous | AppEnvironment.EsAwayModeRequired | AppEnvironment.EsDisplayRequired | AppEnvironment.EsSystemRequired);
		}
		else
		{
			KernelNative.SetThreadExecutionStateWithFallback(AppEnvironment.EsContinuous | AppEnvironment.EsUserPresent | AppEnvironment.EsDisplayRequired | AppEnvironment.EsSystemRequired);
		}
	}

	internal static void ApplyBaseWindowStyle()
	{
		// Passing only the continuous flag clears any system or display requirement set earlier by
		// the two methods above.
		KernelNative.SetThreadExecutionStateWithFallback(AppEnvironment.EsContinuous);
	}

	private static void OnShutdownEvent(object sender, System.EventArgs e)
	{
		AppEnvironment.IsShuttingDown = true;
		AppEnvironment.ShutdownOnce();
	}

	private static void OnUnhandledException(object sender, System.UnhandledExceptionEventArgs e)
	{
		System.Exception exception;

		if (e == null)
		{
			exception = new InvalidStateException();
		}
		else
		{
			if (e.ExceptionObject != null)
			{
				if (e.ExceptionObject is System.Exception)
				{
					// A real exception object is passed on wrapped in LookupMissException. A null
					// argument, a missing object or a non-Exception object becomes
					// InvalidStateException instead.
					exception = new LookupMissException(e.ExceptionObject);
				}
				else
				{
					exception = new InvalidStateException();
				}
			}
			else
			{
				exception = new InvalidStateException();
			}
		}

		// Cleanup runs before the rethrow, because the process may not get another chance to run
		// it.
		AppEnvironment.ShutdownOnce();

		// The handler is detached before rethrowing, so the rethrown exception cannot enter this
		// handler again.
		System.AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(AppEnvironment.OnUnhandledException);

		throw exception;
	}

	internal static void ShutdownOnce()
	{
		// Only the first caller moves ShutdownState from 0 to 1. The three cleanup calls therefore
		// run once, even though domain unload, process exit, application exit and an unhandled
		// exception can all reach this point, possibly on different threads.
		if (Interlocked.CompareExchange(ref AppEnvironment.ShutdownState, 1, 0) == 0)
		{
			BackgroundLoop.SignalShutdown();
			ManagedStateCleaner.Shutdown();
			FinalCleanup.SweepWorkers();
		}
	}

	internal static string[] GetAllSubdirectories(string folder)
	{
		System.IO.DirectoryInfo directory = null;
		System.IO.DirectoryInfo[] children = null;
		string[] result;
		string[] entries;
		string[] childPaths = null;
		string[][] found;
		bool[] scanned;
		string[] grownEntries;
		bool[] grownScanned;
		int prefixLength;
		int added;
		int position;
		string root;

		if (folder == null)
		{
			throw new InvalidArgumentException();
		}

		if (folder == System.String.Empty)
		{
			throw new InvalidArgumentException();
		}

		if (!AppEnvironment.DirectoryExistsSafe(folder))
		{
			// A missing folder is reported as TimeoutException carrying the folder.
			throw new TimeoutException(folder);
		}

		root = folder.Replace('/', '\\');
		// A drive root such as "C:\" keeps its backslash, while any other trailing backslash is
		// removed.
		root = (root.EndsWith(":\\") ? root : (root.EndsWith("\\") ? root.Substring(0, root.Length - 1) : root));
		entries = new string[1];
		scanned = new bool[1];
		// Entry 0 stands for the root and is held as an empty string. It is resolved to root when
		// scanned.
		entries[0] = System.String.Empty;
		scanned[0] = false;
		added = 1;

		// This is a breadth-first walk. Each round scans only the entries not yet scanned and
		// appends their children, and the walk stops when a round adds none.
		while (added > 0)
		{
			found = new string[entries.Length][];

			for (int i = 0; i < entries.Length; ++i)
			{
				if (!scanned[i])
				{
					scanned[i] = true;

					try
					{
						directory = AppEnvironment.GetDirectoryInfoSafe(entries[i] == System.String.Empty ? root : entries[i]);

						children = directory.GetDirectories();

						if (children != null && children.Length > 0)
						{
							childPaths = new string[children.Length];

							for (int j = 0; j < childPaths.Length; ++j)
							{
								try
								{
									childPaths[j] = children[j].FullName;
								}
								catch (System.Exception)
								{
									childPaths[j] = (entries[i] == System.String.Empty ? root : entries[i]) + "\\" + (children[j].Name);
								}
							}

							found[i] = childPaths;
						}

						directory = null;

						children = null;
						childPaths = null;
					}
					catch (System.Exception)
					{
						directory = null;

						children = null;
						childPaths = null;
					}
				}
			}

			added = 0;

			for (int i = 0; i < entries.Length; ++i)
			{
				if (found[i] != null)
				{
					added += found[i].Length;
				}
			}

			if (added > 0)
			{
				grownEntries = new string[entries.Length + added];
				grownScanned = new bool[entries.Length + added];

				for (int i = 0; i < entries.Length; ++i)
				{
					grownEntries[i] = entries[i];
					// Every existing entry has been scanned by this point, so only the new
					// children are marked unscanned.
					grownScanned[i] = true;
				}

				position = 0;

				for (int i = 0; i < entries.Length; ++i)
				{
					if (found[i] != null && found[i].Length > 0)
					{
						for (int j = 0; j < found[i].Length; ++j)
						{
							grownEntries[entries.Length + position] = found[i][j];
							grownScanned[entries.Length + position] = false;

							++position;
						}
					}
				}

				entries = grownEntries;
				scanned = grownScanned;

				grownEntries = null;
				grownScanned = null;
			}
		}

		result = new string[entries.Length];

		// For root "C:\data", the prefix length is 8, so "C:\data\x\y" becomes "x\y". For "C:\",
		// it is 3.
		prefixLength = root.EndsWith("\\") ? root.Length : root.Length + 1;

		// Index 0 (the root itself) is never filled and stays null, so callers see relative paths
		// from index 1 on.
		for (int i = 1; i < result.Length; ++i)
		{
			result[i] = entries[i].Substring(prefixLength, entries[i].Length - prefixLength);
		}

		entries = null;
		scanned = null;

		return result;
	}

	internal static System.IO.DirectoryInfo GetDirectoryInfoSafe(string folder)
	{
		bool exists;
		string normalized;

		if (folder == null || folder == System.String.Empty)
		{
			return new System.IO.DirectoryInfo(System.String.Empty);
		}

		exists = System.IO.Directory.Exists(folder);

		if (exists)
		{
			return new System.IO.DirectoryInfo(folder);
		}

		normalized = folder.Replace('/', '\\');
		exists = System.IO.Directory.Exists(normalized);

		if (exists)
		{
			return new System.IO.DirectoryInfo(normalized);
		}

		if (normalized.EndsWith("\\"))
		{
			return new System.IO.DirectoryInfo(normalized.Substring(0, normalized.Length - 1));
		}

		return new System.IO.DirectoryInfo(System.String.Empty);
	}

	/// <summary>
	/// The check is tried on the path as given, then with forward slashes turned to backslashes,
	/// then without a trailing backslash.
	/// </summary>
	internal static bool DirectoryExistsSafe(string folder)
	{
		bool exists;
		string normalized;

		if (folder == null || folder == System.String.Empty)
		{
			return false;
		}

		exists = System.IO.Directory.Exists(folder);

		if (exists)
		{
			return true;
		}

		normalized = folder.Replace('/', '\\');
		exists = System.IO.Directory.Exists(normalized);

		if (exists)
		{
			return true;
		}

		if (!normalized.EndsWith("\\"))
		{
			return false;
		}

		return System.IO.Directory.Exists(normalized.Substring(0, normalized.Length - 1));
	}

	internal static string[] GetFilesByExtension(string folder, string extension, bool recursive, bool skipRecycleBin, bool skipSystemVolumeInformation)
	{
		System.IO.DirectoryInfo directory = null;
		System.IO.FileInfo[] files = null;
		string lowerExtension = System.String.Empty;
		string lowerPath = System.String.Empty;
		string[] result = null;
		string[] subfolders = null;
		string[] paths = null;
		string[][] pathsPerFolder = null;
		int matchCount = 0;
		int position = 0;
		int prefixLength = 0;
		int total = 0;
		int copied = 0;
		bool excludeRecycleBin = false;
		bool excludeSystemVolume = false;
		string root = System.String.Empty;

		if (folder == null)
		{
			throw new InvalidArgumentException();
		}

		if (folder == System.String.Empty)
		{
			throw new InvalidArgumentException();
		}

		if (!AppEnvironment.DirectoryExistsSafe(folder))
		{
			throw new TimeoutException(folder);
		}

		if (extension == null)
		{
			throw new InvalidArgumentException();
		}

		if (extension == System.String.Empty)
		{
			throw new InvalidArgumentException();
		}

		if (!extension.StartsWith("."))
		{
			throw new InvalidArgumentException();
		}

		if (extension.Length == 1)
		{
			throw new InvalidArgumentException();
		}

		lowerExtension = extension.ToLower();
		root = folder.Replace('/', '\\');
		root = (root.EndsWith(":\\") ? root : (root.EndsWith("\\") ? root.Substring(0, root.Length - 1) : root));

		// Exclusion only applies when the folder is a drive root or already lies inside the
		// recycle bin or system volume folder.
		if (skipRecycleBin)
		{
			if (folder.EndsWith(":\\") || folder.ToLower().IndexOf(":\\$recycle.bin\\") >= 0)
			{
				excludeRecycleBin = true;
			}
		}

		if (skipSystemVolumeInformation)
		{
			if (folder.EndsWith(":\\") || folder.ToLower().IndexOf(":\\system volume information\\") >= 0)
			{
				excludeSystemVolume = true;
			}
		}

		try
		{
			if (!recursive)
			{
				if (excludeRecycleBin && folder.ToLower().IndexOf(":\\$recycle.bin\\") >= 0)
				{
					return new string[0];
				}

				if (excludeSystemVolume && folder.ToLower().IndexOf(":\\system volume information\\") >= 0)
				{
					return new string[0];
				}

				directory = AppEnvironment.GetDirectoryInfoSafe(root);

				files = directory.GetFiles("*" + lowerExtension, System.IO.SearchOption.TopDirectoryOnly);

				if (files == null)
				{
					directory = null;

					return new string[0];
				}

				if (files.Length == 0)
				{
					files = null;
					directory = null;

					return new string[0];
				}

				paths = new string[files.Length];

				for (int i = 0; i < files.Length; ++i)
				{
					try
					{
						paths[i] = files[i].FullName;
					}
					catch (System.Exception)
					{
						paths[i] = root + (root.EndsWith("\\") ? System.String.Empty : "\\") + (files[i].Name);
					}
				}

				files = null;
				directory = null;
			}
			else
			{
				if (excludeRecycleBin && folder.ToLower().IndexOf(":\\$recycle.bin\\") >= 0)
				{
					return new string[0];
				}

				if (excludeSystemVolume && folder.ToLower().IndexOf(":\\system volume information\\") >= 0)
				{
					return new string[0];
				}

				subfolders = AppEnvironment.GetAllSubdirectories(root);

				if (subfolders == null)
				{
					return new string[0];
				}

				if (subfolders.Length == 0)
				{
					subfolders = null;

					return new string[0];
				}

				if (excludeRecycleBin || excludeSystemVolume)
				{
					// Subfolders are filtered by name only for a drive root. A blanked entry is
					// skipped below.
					if (folder.EndsWith(":\\"))
					{
						for (int i = 0; i < subfolders.Length; ++i)
						{
							if (subfolders[i] != null && subfolders[i] != System.String.Empty)
							{
								if (excludeRecycleBin == true)
								{
									if (subfolders[i].ToLower().StartsWith("$recycle.bin") == true || subfolders[i].ToLower().EndsWith("\\$recycle.bin") == true)
									{
										subfolders[i] = System.String.Empty;

										continue;
									}
								}

								if (excludeSystemVolume == true)
								{
									if (subfolders[i].ToLower().StartsWith("system volume information") == true || subfolders[i].ToLower().EndsWith("\\system volume information") == true)
									{
										subfolders[i] = System.String.Empty;
									}
								}
							}
						}
					}
				}

				pathsPerFolder = new string[subfolders.Length][];

				for (int i = 0; i < subfolders.Length; ++i)
				{
					try
					{
						if (subfolders[i] == System.String.Empty)
						{
							continue;
						}

						// For index 0, which is null from GetAllSubdirectories, this builds root
						// plus a separator, so the root folder's own files are included.
						directory = AppEnvironment.GetDirectoryInfoSafe(root + (subfolders[i] == System.String.Empty ? System.String.Empty : (root.EndsWith("\\") ? System.String.Empty : "\\") + subfolders[i]));

						files = directory.GetFiles("*" + lowerExtension, System.IO.SearchOption.TopDirectoryOnly);

						if (files == null)
						{
							directory = null;

							continue;
						}

						if (files.Length == 0)
						{
							files = null;
							directory = null;

							continue;
						}

						paths = new string[files.Length];

						for (int j = 0; j < files.Length; ++j)
						{
							try
							{
								paths[j] = files[j].FullName;
							}
							catch (System.Exception)
							{
								paths[j] = root + (subfolders[i] == System.String.Empty ? System.String.Empty : (root.EndsWith("\\") ? System.String.Empty : "\\") + subfolders[i]) + "\\" + (files[j].Name);
							}
						}

						pathsPerFolder[i] = paths;

						files = null;
						paths = null;
						directory = null;
					}
					catch (System.Exception)
					{
						files = null;
						paths = null;
						directory = null;
					}
				}

				total = 0;

				for (int i = 0; i < subfolders.Length; ++i)
				{
					if (pathsPerFolder[i] != null)
					{
						total += pathsPerFolder[i].Length;
					}
				}

				if (total == 0)
				{
					pathsPerFolder = null;
					subfolders = null;

					return new string[0];
				}

				paths = new string[total];

				copied = 0;

				for (int i = 0; i < subfolders.Length; ++i)
				{
					if (pathsPerFolder[i] != null)
					{
						for (int j = 0; j < pathsPerFolder[i].Length; ++j)
						{
							paths[copied] = pathsPerFolder[i][j];

							++copied;
						}
					}
				}

				pathsPerFolder = null;
				subfolders = null;
			}

			// GetFiles pattern matching can return names whose extension only begins with the
			// given one, so each path is checked again against the lower-cased extension.
			for (int i = 0; i < paths.Length; ++i)
			{
				lowerPath = paths[i].ToLower();

				if (!lowerPath.EndsWith(lowerExtension))
				{
					paths[i] = null;
				}
				else
				{
					++matchCount;
				}
			}

			if (matchCount == 0)
			{
				paths = null;

				return new string[0];
			}

			result = new string[matchCount];

			position = 0;

			// The same prefix rule as GetAllSubdirectories applies, so results are relative to
			// root.
			prefixLength = root.EndsWith("\\") ? root.Length : root.Length + 1;

			for (int i = 0; i < paths.Length; ++i)
			{
				if (paths[i] != null)
				{
					result[position] = paths[i].Substring(prefixLength, paths[i].Length - prefixLength);

					++position;
				}
			}

			lowerPath = null;
			lowerExtension = null;
			paths = null;

			return result;
		}
		catch (System.Exception)
		{
			directory = null;
			lowerPath = null;
			lowerExtension = null;
			paths = null;
			pathsPerFolder = null;
			subfolders = null;

			return new string[0];
		}
	}

	/// <summary>
	/// This never returns. It keeps calling Kill until the process ends.
	/// </summary>
	internal static void KillCurrentProcessForever()
	{
		while (true)
		{
			try
			{
				System.Diagnostics.Process.GetCurrentProcess().Kill();
			}
			catch (System.Exception)
			{
			}
		}
	}

	internal static void RunApplication()
	{
		Application.Run();
	}

	internal static void RunApplicationWithForm(Form form)
	{
		Application.Run(form);
	}

	public sealed override string ToString()
	{
		return System.String.Empty;
	}

	/// <summary>
	/// Plain field layout of an image header. Field order defines the layout, so it must not be
	/// reordered.
	/// </summary>
	internal struct RawHeader
	{
		internal ushort Type;
		internal ushort Count;
		internal uint Size;
		internal System.IntPtr OffsetX;
		internal System.IntPtr OffsetY;
		internal System.UIntPtr Flags;
		internal uint Reserved1;
		internal uint Reserved2;
		internal uint Reserved3;
		internal ushort Version;
		internal ushort Kind;
	};
}
