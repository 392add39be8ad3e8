/*
 * Wraps a borderless, multiline, non-wrapping WinForms text box as an IControlElement that sizes
 * itself to its text. FitToText measures each line, with GDI+ on Mono and TextRenderer otherwise.
 * It then resizes the box to the widest line, with one line height per line. It runs after
 * accepted text changes, size and font changes, and a flag stops its own resize from re-entering
 * it. OnTextChanged can truncate to a maximum length and passes events on only when the text
 * differs from the last accepted value. Creation, the registry, the layout and wait-cursor
 * counters and the paired flags follow the numeric spinner's pattern.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

internal sealed class TrackedTextBox : TextBox, IControlElement
{
	private static CriticalLock registryLock = new CriticalLock();

	/// <summary>
	/// Shared registry of created text boxes, grown in steps of 1024 slots by Register.
	/// </summary>
	private static TrackedTextBox[] registry = new TrackedTextBox[1024];

	private int cursorWaitCount;

	private CollapsiblePanel owningPanel;

	private Cursor savedCursor = Cursors.Default;

	private Cursor currentCursor = Cursors.Default;

	private bool trackPanel = true;

	private bool activating;

	private bool shown = true;

	private bool enabledState = true;

	/// <summary>
	/// Maximum accepted length; 0 turns truncation off and leaves only the change check.
	/// </summary>
	private int maxTextLength;

	/// <summary>
	/// Last text accepted by OnTextChanged; a change event whose text equals it is swallowed.
	/// </summary>
	private string lastText = string.Empty;

	private bool allowRightClick;

	/// <summary>
	/// True while FitToText runs. The resize it triggers calls back in through OnSizeChanged and
	/// returns at once.
	/// </summary>
	private bool measuring;

	private int layoutSuspendCount;

	private MouseEventArgs lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);

	static TrackedTextBox()
	{
		for (int i = 0; i < registry.Length; i++)
		{
			registry[i] = null;
		}
	}

	/// <summary>
	/// Every Create overload passes readOnly true, so only CreateAndRegister can build an editable
	/// box.
	/// </summary>
	internal static TrackedTextBox Create(IControlElement parent, string text, int maxLength, Point location)
	{
		return TrackedTextBox.CreateAndRegister(parent, text, maxLength, location, true, true, true, false, true);
	}

	internal static TrackedTextBox Create(IControlElement parent, string text, int maxLength, Point location, bool enabled)
	{
		return TrackedTextBox.CreateAndRegister(parent, text, maxLength, location, enabled, true, true, false, true);
	}

	internal static TrackedTextBox Create(IControlElement parent, string text, int maxLength, Point location, bool enabled, bool visible)
	{
		return TrackedTextBox.CreateAndRegister(parent, text, maxLength, location, enabled, visible, true, false, true);
	}

	internal static TrackedTextBox Create(IControlElement parent, string text, int maxLength, Point location, bool enabled, bool visible, bool trackPanel)
	{
		return TrackedTextBox.CreateAndRegister(parent, text, maxLength, location, enabled, visible, trackPanel, false, true);
	}

	internal static TrackedTextBox Create(IControlElement parent, string text, int maxLength, Point location, bool enabled, bool visible, bool trackPanel, bool allowRightClick)
	{
		return TrackedTextBox.CreateAndRegister(parent, text, maxLength, location, enabled, visible, trackPanel, allowRightClick, true);
	}

	internal static TrackedTextBox CreateAndRegister(IControlElement parent, string text, int maxLength, Point location, bool enabled, bool visible, bool trackPanel, bool allowRightClick, bool readOnly)
	{
		TrackedTextBox textBox = null;
		if (parent == null)
		{
			throw new InvalidArgumentException();
		}
		textBox = new TrackedTextBox(text, maxLength, location, enabled, visible, trackPanel, allowRightClick, readOnly);
		parent.SetParent(textBox);
		return textBox;
	}

	/// <summary>
	/// Text must be non-null and maxLength non-negative. The 1×1 size is temporary: FitToText near
	/// the end sizes the box from its text, inside the same layout suspension as the other
	/// settings.
	/// </summary>
	private TrackedTextBox(string text, int maxLength, Point location, bool enabled, bool visible, bool trackPanel, bool allowRightClick, bool readOnly)
	{
		if (text == null)
		{
			throw new InvalidArgumentException();
		}
		if (maxLength < 0)
		{
			throw new InvalidArgumentException();
		}
		this.Show();
		this.trackPanel = trackPanel;
		this.maxTextLength = maxLength;
		this.SetLocation(location);
		this.SetSize(new Size(1, 1));
		this.Font = new Font("Verdana", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		base.Margin = new Padding(0);
		// As in the spinner, SetVisible sets base.Enabled and SetEnabled sets base.Visible.
		this.SetVisible(enabled);
		this.SetEnabled(visible);
		this.Text = text;
		base.ReadOnly = readOnly;
		base.WordWrap = false;
		base.BackColor = Color.White;
		this.ForeColor = Color.Black;
		// The base limit is fixed at 32767; maxLength is enforced separately in OnTextChanged.
		this.MaxLength = 32767;
		base.Multiline = true;
		base.ScrollBars = ScrollBars.None;
		// Only editable boxes accept Enter and Tab as input.
		if (!readOnly)
		{
			base.AcceptsReturn = true;
			base.AcceptsTab = true;
		}
		else
		{
			base.AcceptsReturn = false;
			base.AcceptsTab = false;
		}
		base.WordWrap = false;
		base.BorderStyle = BorderStyle.None;
		this.allowRightClick = allowRightClick;
		this.FitToText();
		this.Arrange();
		TrackedTextBox.Register(this);
	}

	/// <summary>
	/// Puts the box in the first empty slot. When none is empty, it copies every entry into an
	/// array 1024 longer and takes the first new slot. A box already present, or any other
	/// exception, releases the lock and returns without rethrowing.
	/// </summary>
	private static void Register(TrackedTextBox textBox)
	{
		int token = 0;
		TrackedTextBox[] oldRegistry = null;
		if (textBox == null)
		{
			throw new InvalidArgumentException();
		}
		try
		{
			do
			{
				TrackedTextBox.registryLock.TryEnter(ref token);
			}
			while (token == 0);
			for (int i = 0; i < TrackedTextBox.registry.Length; i++)
			{
				if (TrackedTextBox.registry[i] == textBox)
				{
					throw new InvalidStateException();
				}
			}
			for (int i = 0; i < TrackedTextBox.registry.Length; i++)
			{
				if (TrackedTextBox.registry[i] == null)
				{
					TrackedTextBox.registry[i] = textBox;
					TrackedTextBox.registryLock.Exit(token);
					return;
				}
			}
			oldRegistry = TrackedTextBox.registry;
			TrackedTextBox.registry = new TrackedTextBox[oldRegistry.Length + 1024];
			for (int i = 0; i < oldRegistry.Length; i++)
			{
				TrackedTextBox.registry[i] = oldRegistry[i];
				oldRegistry[i] = null;
			}
			TrackedTextBox.registry[oldRegistry.Length] = textBox;
			for (int i = oldRegistry.Length + 1; i < TrackedTextBox.registry.Length; i++)
			{
				TrackedTextBox.registry[i] = null;
			}
			oldRegistry = null;
			TrackedTextBox.registryLock.Exit(token);
		}
		catch (Exception)
		{
			if (token != 0)
			{
				TrackedTextBox.registryLock.Exit(token);
			}
		}
	}

	public new Point Location()
	{
		return base.Location;
	}

	public Size ElementSize()
	{
		return base.Size;
	}

	public void SetLocation(Point location)
	{
		base.Location = location;
	}

	public void SetSize(Size size)
	{
		if (size.Width != this.Width() || size.Height != this.Height())
		{
			this.Show();
			this.SetLeft(size.Width);
			this.SetTop(size.Height);
			this.Arrange();
		}
	}

	public void SetLeft(int width)
	{
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		base.Width = width;
	}

	public void SetTop(int height)
	{
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		base.Height = height;
	}

	public new int Width()
	{
		return base.Width;
	}

	public new int Height()
	{
		return base.Height;
	}

	public bool IsPressed()
	{
		return this.shown;
	}

	public void Deactivate()
	{
		if (!this.shown)
		{
			this.shown = true;
			base.Visible = true;
		}
	}

	public void Reset()
	{
		if (this.shown)
		{
			this.shown = false;
			base.Visible = false;
		}
	}

	public void Activate()
	{
		if (!this.shown)
		{
			this.Deactivate();
		}
		else
		{
			this.Reset();
		}
	}

	public void SetEnabled(bool value)
	{
		if (value)
		{
			this.Deactivate();
		}
		else
		{
			this.Reset();
		}
	}

	public bool IsEnabled()
	{
		return base.Enabled;
	}

	public bool IsActive()
	{
		return base.Visible;
	}

	public bool IsDragging()
	{
		return this.enabledState;
	}

	public void BeginDrag()
	{
		if (!this.enabledState)
		{
			this.enabledState = true;
			base.Enabled = true;
		}
	}

	public void EndDrag()
	{
		if (this.enabledState)
		{
			this.enabledState = false;
			base.Enabled = false;
		}
	}

	public void Collapse()
	{
		if (!this.enabledState)
		{
			this.BeginDrag();
		}
		else
		{
			this.EndDrag();
		}
	}

	public void SetVisible(bool value)
	{
		if (value)
		{
			this.BeginDrag();
		}
		else
		{
			this.EndDrag();
		}
	}

	protected sealed override void OnDoubleClick(EventArgs e)
	{
		base.OnDoubleClick(e);
	}

	protected sealed override void OnMouseDown(MouseEventArgs e)
	{
		this.lastMouseDown = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
		base.OnMouseDown(e);
	}

	protected sealed override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);
		this.lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
	}

	/// <summary>
	/// Right-button clicks are dropped unless allowed. The button is read from mouse data in the
	/// arguments or from the recorded press; if neither exists, the method throws.
	/// </summary>
	protected sealed override void OnClick(EventArgs e)
	{
		MouseEventArgs mouseArgs = null;
		if (!this.allowRightClick)
		{
			if (e is MouseEventArgs)
			{
				mouseArgs = e as MouseEventArgs;
				if (mouseArgs.Button == MouseButtons.Right)
				{
					return;
				}
			}
			else if (this.lastMouseDown.X >= 0 && this.lastMouseDown.Y >= 0)
			{
				if (this.lastMouseDown.Button == MouseButtons.Right)
				{
					return;
				}
			}
			else
			{
				throw new InvalidStateException();
			}
		}
		base.OnClick(e);
	}

	/// <summary>
	/// The activating flag stops focus changes made during RouteActivation from routing again.
	/// </summary>
	protected sealed override void OnGotFocus(EventArgs e)
	{
		bool handled = false;
		if (this.trackPanel && !this.activating)
		{
			this.activating = true;
			CollapsiblePanel.RouteActivation(this, ref handled);
			this.activating = false;
		}
		base.OnGotFocus(e);
	}

	/// <summary>
	/// An outside size change is immediately replaced by the text-fitted size.
	/// </summary>
	protected sealed override void OnSizeChanged(EventArgs e)
	{
		base.OnSizeChanged(e);
		this.FitToText();
	}

	protected sealed override void OnFontChanged(EventArgs e)
	{
		base.OnFontChanged(e);
		this.FitToText();
	}

	/// <summary>
	/// Returns a new array each call, empty when the control has no lines.
	/// </summary>
	internal string[] GetLines()
	{
		string[] result = null;
		if (base.Lines == null || base.Lines.Length == 0)
		{
			return new string[0];
		}
		result = new string[base.Lines.Length];
		for (int i = 0; i < result.Length; i++)
		{
			result[i] = base.Lines[i];
		}
		return result;
	}

	/// <summary>
	/// Only text that differs from lastText reaches the panel notification, the base TextChanged
	/// event and the refit; an unchanged text returns early.
	/// </summary>
	protected sealed override void OnTextChanged(EventArgs e)
	{
		string truncated = string.Empty;
		if (this.trackPanel && base.Parent != null && this.owningPanel == null)
		{
			this.owningPanel = CollapsiblePanel.FindOwningPanel(this);
		}
		if (this.maxTextLength > 0)
		{
			// Example with maxTextLength 5 and lastText "abc": pasting "abcdefg" gives "abcde",
			// which is new. It is recorded and written back; the nested event from that write
			// finds it equal to lastText and returns, and this outer call notifies once. Typing a
			// sixth character onto "abcde" truncates to the same value, so the else branch
			// restores the text with no notification.
			if (this.Text.Length > this.maxTextLength)
			{
				truncated = this.Text.Substring(0, this.maxTextLength);
				if (this.lastText.CompareTo(truncated) != 0)
				{
					this.lastText = truncated;
					this.Text = truncated;
					truncated = string.Empty;
				}
				else
				{
					this.Text = this.lastText;
					truncated = string.Empty;
					return;
				}
			}
			else if (this.Text.Length <= this.maxTextLength)
			{
				// Within the limit, a text that differs is recorded and passed on.
				if (this.lastText.CompareTo(this.Text) != 0)
				{
					this.lastText = this.Text;
				}
				else
				{
					return;
				}
			}
		}
		else if (this.lastText.CompareTo(this.Text) != 0)
		{
			this.lastText = this.Text;
		}
		else
		{
			return;
		}
		// The panel is counted before the base event and TitledStackPanel.ActivateSection runs
		// after it; FitToText then sizes the box for the new text.
		if (this.owningPanel != null)
		{
			this.owningPanel.CountPopupEntry();
		}
		base.OnTextChanged(e);
		if (this.owningPanel != null)
		{
			TitledStackPanel.ActivateSection(this);
		}
		this.FitToText();
	}

	/// <summary>
	/// Empty lines still count toward the height. With no lines at all, the height is twice padding
	/// plus the font height and the width twice the whole-point font size. For example, an 8 pt
	/// font with no 3D border gives width 16 and height 20 plus Font.Height. A zero measured width
	/// or height also falls back to twice the point size.
	/// </summary>
	private void FitToText()
	{
		string[] lines = null;
		int maxWidth = 0;
		int totalHeight = 0;
		int width = 0;
		int height = 0;
		int padding = 0;
		Size lineSize = default(Size);
		Size unbounded = default(Size);
		int lineHeight = 0;
		StringFormat format = StringFormat.GenericTypographic;
		SizeF measured = default(SizeF);
		if (!this.measuring)
		{
			this.measuring = true;
			// Padding only affects the no-lines case.
			padding = ((base.BorderStyle != BorderStyle.Fixed3D) ? 10 : 14);
			lines = base.Lines;
			if (lines == null || lines.Length == 0)
			{
				height = (padding << 1) + this.Font.Height;
				width = ((int)this.Font.Size << 1);
				if (!(this.ElementSize() == new Size(width, height)))
				{
					this.SetSize(new Size(width, height));
				}
				this.measuring = false;
			}
			else
			{
				maxWidth = 0;
				totalHeight = 0;
				// The Graphics object is disposed in the finally block even if measuring throws.
				Graphics graphics = base.CreateGraphics();
				try
				{
					unbounded = new Size(int.MaxValue, int.MaxValue);
					// On Mono, GDI+ MeasureString with antialiasing is used, counting trailing
					// spaces and without clipping. Elsewhere TextRenderer measures with no padding
					// and with external leading.
					if (AppEnvironment.IsMonoRuntime)
					{
						graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
						format.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip;
					}
					if (AppEnvironment.IsMonoRuntime)
					{
						// Line height comes from a single space, so each line adds the same
						// amount: three lines at 13 pixels give 39.
						lineHeight = (int)graphics.MeasureString(" ", this.Font, unbounded, format).Height;
					}
					else
					{
						lineHeight = TextRenderer.MeasureText(graphics, " ", this.Font, unbounded, TextFormatFlags.NoPadding | TextFormatFlags.ExternalLeading).Height;
					}
					for (int i = 0; i < lines.Length; i++)
					{
						if (lines[i] != null && lines[i].Length > 0)
						{
							if (AppEnvironment.IsMonoRuntime)
							{
								measured = graphics.MeasureString(lines[i], this.Font, unbounded, format);
								lineSize = new Size((int)measured.Width, (int)measured.Height);
							}
							else
							{
								lineSize = TextRenderer.MeasureText(graphics, lines[i], this.Font, unbounded, TextFormatFlags.NoPadding | TextFormatFlags.ExternalLeading);
							}
							maxWidth = ((maxWidth <= lineSize.Width) ? lineSize.Width : maxWidth);
							totalHeight += lineHeight;
						}
						else
						{
							totalHeight += lineHeight;
						}
					}
				}
				finally
				{
					if (graphics != null)
					{
						((IDisposable)graphics).Dispose();
					}
				}
				width = ((maxWidth == 0) ? ((int)this.Font.Size << 1) : maxWidth);
				height = ((totalHeight == 0) ? ((int)this.Font.Size << 1) : totalHeight);
				// SetSize runs only on a real change. The OnSizeChanged it causes returns at once
				// because measuring is still true.
				if (!(this.ElementSize() == new Size(width, height)))
				{
					this.SetSize(new Size(width, height));
				}
				this.measuring = false;
			}
		}
	}

	public new void Show()
	{
		this.layoutSuspendCount++;
		if (this.layoutSuspendCount == 1)
		{
			base.SuspendLayout();
		}
	}

	public void Arrange()
	{
		this.layoutSuspendCount--;
		if (this.layoutSuspendCount < 0)
		{
			throw new InvalidStateException();
		}
		if (this.layoutSuspendCount == 0)
		{
			base.ResumeLayout(true);
		}
	}

	public void Draw(Graphics graphics, Rectangle bounds)
	{
	}

	public void SetParent(IControlElement child)
	{
		throw new InvalidStateException();
	}

	public void SetBackColor(Color color)
	{
		// Only a real color change is applied, and the box is repainted only when both the shown
		// flag and Visible are true.
		if (!(this.BackColor == color))
		{
			this.BackColor = color;
			if (this.shown && this.IsActive())
			{
				this.Invalidate();
			}
		}
	}

	public void SetForeColor(Color color)
	{
		if (!(this.ForeColor == color))
		{
			this.ForeColor = color;
			if (this.shown && this.IsActive())
			{
				this.Invalidate();
			}
		}
	}

	public int GetKind()
	{
		return this.layoutSuspendCount;
	}

	public bool IsLocked()
	{
		return false;
	}

	public bool IsReadOnly()
	{
		return false;
	}

	/// <summary>
	/// Only the outermost call saves the cursor, switches to the wait cursor and sends message 32
	/// so WndProc applies it at once.
	/// </summary>
	public new void Update()
	{
		this.cursorWaitCount++;
		if (this.cursorWaitCount == 1)
		{
			this.savedCursor = this.currentCursor;
			this.currentCursor = AppEnvironment.WaitCursor;
			if (base.Handle != IntPtr.Zero)
			{
				NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, new IntPtr(1L));
			}
		}
	}

	/// <summary>
	/// Reaching zero restores the saved cursor; an unmatched call throws.
	/// </summary>
	public void Repaint()
	{
		this.cursorWaitCount += -1;
		if (this.cursorWaitCount < 0)
		{
			throw new InvalidStateException();
		}
		if (this.cursorWaitCount == 0)
		{
			this.currentCursor = this.savedCursor;
			if (base.Handle != IntPtr.Zero)
			{
				NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, new IntPtr(1L));
			}
		}
	}

	/// <summary>
	/// During a wait this reports the cursor that will return afterwards.
	/// </summary>
	public Cursor GetCursor()
	{
		if (this.currentCursor == AppEnvironment.WaitCursor)
		{
			return this.savedCursor;
		}
		return this.currentCursor;
	}

	public void SetCursor(Cursor cursor)
	{
		if (cursor == null)
		{
			throw new InvalidArgumentException();
		}
		if (cursor == AppEnvironment.WaitCursor)
		{
			throw new InvalidArgumentException();
		}
		// During a wait, the new cursor is only stored and appears after the last Repaint.
		if (this.currentCursor == AppEnvironment.WaitCursor)
		{
			this.savedCursor = cursor;
			return;
		}
		this.currentCursor = cursor;
		if (base.Handle != IntPtr.Zero)
		{
			NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, new IntPtr(1L));
		}
	}

	public int GetLayer()
	{
		return this.cursorWaitCount;
	}

	protected sealed override void WndProc(ref Message m)
	{
		// Message 32 copies currentCursor into Cursor before base handling.
		if (m.Msg == 32)
		{
			if (this.Cursor != this.currentCursor)
			{
				this.Cursor = this.currentCursor;
			}
			base.WndProc(ref m);
			return;
		}
		base.WndProc(ref m);
	}
}
