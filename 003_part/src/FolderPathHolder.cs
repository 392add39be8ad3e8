using System;

/// <summary>
/// Growable text buffer. AppEnvironment keeps a path in it; ResourcePacker builds generated source
/// in it and flushes it to a file chunk by chunk.
/// </summary>
internal sealed class FolderPathHolder
{
	private readonly int chunkSize;

	private char[] contents;

	private int length;

	internal FolderPathHolder() : this(260, 1)
	{
	}

	/// <summary>
	/// Starts with room for chunks times chunkSize characters and grows by whole chunks.
	/// </summary>
	internal FolderPathHolder(int chunkSize, int chunks)
	{
		this.chunkSize = chunkSize;
		contents = new char[chunkSize * chunks];
	}

	internal void add_output(string text)
	{
		char[] grown = null;
		if (length + text.Length > contents.Length)
		{
			grown = new char[((length + text.Length) / chunkSize + 1) * chunkSize];
			Array.Copy(contents, grown, length);
			contents = grown;
		}
		text.CopyTo(0, contents, length, text.Length);
		length += text.Length;
	}

	internal void add_output_newline()
	{
		add_output(Environment.NewLine);
	}

	internal void clear_real_contents()
	{
		length = 0;
	}

	internal int get_current_output_size()
	{
		return length;
	}

	internal char[] get_real_contents()
	{
		char[] result = new char[length];
		Array.Copy(contents, result, length);
		return result;
	}

	internal string get_real_contents_string()
	{
		return new string(contents, 0, length);
	}

	public sealed override string ToString()
	{
		return string.Empty;
	}
}
