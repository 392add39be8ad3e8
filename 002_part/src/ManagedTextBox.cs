/*
 * A single-line WinForms text box that a host container creates and adopts through static
 * factories, each of which funnels into CreateFull. Every new instance is also stored in a static
 * registry array guarded by a spin lock. The box keeps its own visible and enabled flags in step
 * with the base properties. It caps text length in OnTextChanged rather than through MaxLength. It
 * filters right-button clicks and counts nested calls for layout suspension and cursor overrides.
 * The cursor shown is reapplied when message 32 arrives in WndProc.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal sealed class ManagedTextBox : TextBox, IHostContainer
{
	/// <summary>
	/// Shortest factory: a box 100 pixels wide with all remaining options at the defaults
	/// CreateFull receives here.
	/// </summary>
	internal static ManagedTextBox Create(IHostContainer adh, string strText, int intMaxLength, System.Drawing.Point ptPosition)
	{
		return CreateFull(adh, strText, intMaxLength, ptPosition, 100, true, true, true, false, false);
	}

	internal static ManagedTextBox CreateLimited(IHostContainer adh, string strText, int intMaxLength, System.Drawing.Point ptPosition, int intWidth)
	{
		return CreateFull(adh, strText, intMaxLength, ptPosition, intWidth, true, true, true, false, false);
	}

	internal static ManagedTextBox CreateChecked(IHostContainer adh, string strText, int intMaxLength, System.Drawing.Point ptPosition, int intWidth, bool blnVisible)
	{
		return CreateFull(adh, strText, intMaxLength, ptPosition, intWidth, blnVisible, true, true, false, false);
	}

	internal static ManagedTextBox CreateEnabled(IHostContainer adh, string strText, int intMaxLength, System.Drawing.Point ptPosition, int intWidth, bool blnVisible, bool blnEnabled)
	{
		return CreateFull(adh, strText, intMaxLength, ptPosition, intWidth, blnVisible, blnEnabled, true, false, false);
	}

	internal static ManagedTextBox CreateWrapped(IHostContainer adh, string strText, int intMaxLength, System.Drawing.Point ptPosition, int intWidth, bool blnVisible, bool blnEnabled, bool blnPormittedMouseRightClick)
	{
		return CreateFull(adh, strText, intMaxLength, ptPosition, intWidth, blnVisible, blnEnabled, blnPormittedMouseRightClick, false, false);
	}

	internal static ManagedTextBox CreateAdded(IHostContainer adh, string strText, int intMaxLength, System.Drawing.Point ptPosition, int intWidth, bool blnVisible, bool blnEnabled, bool blnPormittedMouseRightClick, bool blnReadOnly)
	{
		return CreateFull(adh, strText, intMaxLength, ptPosition, intWidth, blnVisible, blnEnabled, blnPormittedMouseRightClick, blnReadOnly, false);
	}

	/// <summary>
	/// The host must be non-null or IndexFault is thrown before any control is built. The new box
	/// is added to the host before being returned.
	/// </summary>
	internal static ManagedTextBox CreateFull(IHostContainer adh, string strText, int intMaxLength, System.Drawing.Point ptPosition, int intWidth, bool blnVisible, bool blnEnabled, bool blnPormittedMouseRightClick, bool blnReadOnly, bool blnPasswordChar)
	{
		ManagedTextBox textBox = null;
		if (adh == null) {
			throw new IndexFault();
		}
		textBox = new ManagedTextBox(strText, intMaxLength, ptPosition, intWidth, blnVisible, blnEnabled, blnPormittedMouseRightClick, blnReadOnly, blnPasswordChar);
		adh.AddChild(textBox);
		return textBox;
	}

	/// <summary>
	/// Width must be at least 1, text non-null and the length cap non-negative, or IndexFault is
	/// thrown. A cap of 0 means OnTextChanged never truncates.
	/// </summary>
	private ManagedTextBox(string strText, int intMaxLength, System.Drawing.Point ptPosition, int intWidth, bool blnVisible, bool blnEnabled, bool blnPormittedMouseRightClick, bool blnReadOnly, bool blnPasswordChar)
	{
		if (intWidth < 1) {
			throw new IndexFault();
		}
		if (strText == null) {
			throw new IndexFault();
		}
		if (intMaxLength < 0) {
			throw new IndexFault();
		}
		// This outer pair keeps layout suspended across SetSize's own nested Begin/End pair, so
		// layout resumes only once, at the final EndLayout.
		BeginLayout();
		blnIsObservedByIFrame = blnPormittedMouseRightClick;
		intMaxLengthLbl = intMaxLength;
		this.SetLocation(ptPosition);
		SetSize(new System.Drawing.Size(intWidth, 21));
		System.Drawing.Font font = new System.Drawing.Font("Verdana", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		Font = font;
		Margin = new System.Windows.Forms.Padding(0);
		SetEnabled(blnVisible);
		SetVisible(blnEnabled);
		ReadOnly = blnPasswordChar;
		Text = strText;
		WordWrap = false;
		BackColor = System.Drawing.SystemColors.Window;
		// The native limit is set high and fixed; the caller's cap is enforced by truncation in
		// OnTextChanged through intMaxLengthLbl.
		MaxLength = 32767;
		Multiline = false;
		ScrollBars = ScrollBars.None;
		AcceptsReturn = false;
		AcceptsTab = false;
		WordWrap = false;
		blnAlwaysRightClick = blnReadOnly;
		EndLayout();
		Register(this);
		return;
	}

	/// <summary>
	/// Adds the box to the first empty slot of the shared array. A box that is already present
	/// raises LimitFault inside the try block.
	/// </summary>
	private static void Register(ManagedTextBox point)
	{
		int num = 0;
		ManagedTextBox[] array = null;
		if (point == null) {
			throw new IndexFault();
		}
		try {
			// Spins until due writes a nonzero value into num. That same value is passed to duf on
			// every exit path.
			do {
				registryLock.due(ref num);
			}
			while (num == 0);
			for (int i = 0; i < registeredBoxes.Length; i++) {
				if (registeredBoxes[i] == point) {
					throw new LimitFault();
				}
			}
			for (int j = 0; j < registeredBoxes.Length; j++) {
				if (registeredBoxes[j] == null) {
					registeredBoxes[j] = point;
					registryLock.duf(num);
					return;
				}
			}
			// When no slot is free, the array grows by 1024 and keeps the old entries. For
			// example, a full 1024 array becomes 2048, and the new box lands at index 1024.
			array = registeredBoxes;
			registeredBoxes = new ManagedTextBox[array.Length + 1024];
			for (int k = 0; k < array.Length; k++) {
				registeredBoxes[k] = array[k];
				array[k] = null;
			}
			registeredBoxes[array.Length] = point;
			for (int l = array.Length + 1; l < registeredBoxes.Length; l++) {
				registeredBoxes[l] = null;
			}
			array = null;
			registryLock.duf(num);
		}
		catch (System.Exception) {
			// The lock is released only if it was acquired; the caught exception is not rethrown.
			if (num != 0) {
				registryLock.duf(num);
			}
		}
		return;
	}

	public System.Drawing.Point GetLocation()
	{
		return Location;
	}

	public Size GetSize()
	{
		return Size;
	}

	public void SetLocation(System.Drawing.Point point)
	{
		Location = point;
	}

	/// <summary>
	/// Does nothing when both dimensions already match, so unchanged sizes cause no layout pass.
	/// </summary>
	public void SetSize(Size size)
	{
		if (size.Width != GetWidth() || size.Height != GetHeight()) {
			BeginLayout();
			SetWidth(size.Width);
			SetHeight(size.Height);
			EndLayout();
		}
	}

	public void SetWidth(int v)
	{
		if (v < 1) {
			throw new IndexFault();
		}
		Width = v;
	}

	public void SetHeight(int v)
	{
		if (v < 1) {
			throw new IndexFault();
		}
		Height = v;
	}

	public int GetWidth()
	{
		return Width;
	}

	public int GetHeight()
	{
		return Height;
	}

	public bool HasVisibleFlag()
	{
		return blnVisible;
	}

	/// <summary>
	/// Shown and Hide act only on a state change, keeping blnVisible equal to Visible as long as
	/// these methods are used instead of the base property.
	/// </summary>
	public new void Show()
	{
		if (!blnVisible) {
			blnVisible = true;
			Visible = true;
		}
	}

	public new void Hide()
	{
		if (blnVisible) {
			blnVisible = false;
			Visible = false;
		}
	}

	public void ToggleVisible()
	{
		if (!blnVisible) {
			Show();
		}
		else {
			Hide();
		}
	}

	public void SetVisible(bool blnVisible)
	{
		if (blnVisible) {
			Show();
		}
		else {
			Hide();
		}
	}

	public bool IsEnabled()
	{
		return Enabled;
	}

	public bool IsVisible()
	{
		return Visible;
	}

	public bool HasEnabledFlag()
	{
		return blnEnabled;
	}

	public void Enable()
	{
		if (!blnEnabled) {
			blnEnabled = true;
			Enabled = true;
		}
	}

	public void Disable()
	{
		if (blnEnabled) {
			blnEnabled = false;
			Enabled = false;
		}
	}

	public void ToggleEnabled()
	{
		if (!blnEnabled) {
			this.Enable();
		}
		else {
			this.Disable();
		}
	}

	public void SetEnabled(bool blnEnabled)
	{
		if (blnEnabled) {
			this.Enable();
		}
		else {
			this.Disable();
		}
	}

	protected sealed override void OnDoubleClick(System.EventArgs point)
	{
		base.OnDoubleClick(point);
	}

	/// <summary>
	/// Keeps a copy of the pressed button so OnClick can inspect it when its own arguments are not
	/// MouseEventArgs.
	/// </summary>
	protected sealed override void OnMouseDown(MouseEventArgs point)
	{
		mmeaClicked = new MouseEventArgs(point.Button, point.Clicks, point.X, point.Y, point.Delta);
		base.OnMouseDown(point);
	}

	protected sealed override void OnMouseUp(MouseEventArgs point)
	{
		base.OnMouseUp(point);
		// Resets to the sentinel coordinates (-1, -1) after base handlers run, marking that no
		// press is pending.
		mmeaClicked = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
	}

	/// <summary>
	/// Unless blnAlwaysRightClick is set, right-button clicks are swallowed. A non-mouse click is
	/// judged by the pending press from OnMouseDown. If no press is pending, LimitFault is thrown.
	/// </summary>
	protected sealed override void OnClick(System.EventArgs point)
	{
		MouseEventArgs mouseEventArgs = null;
		if (!blnAlwaysRightClick) {
			if (point is MouseEventArgs) {
				mouseEventArgs = point as MouseEventArgs;
				if (mouseEventArgs.Button == MouseButtons.Right) {
					return;
				}
			}
			else if (mmeaClicked.X >= 0 && mmeaClicked.Y >= 0) {
				if (mmeaClicked.Button == MouseButtons.Right) {
					return;
				}
			}
			else {
				throw new LimitFault();
			}
		}
		base.OnClick(point);
	}

	protected sealed override void OnGotFocus(System.EventArgs point)
	{
		bool flag = false;
		// blnFocusEventBeingHandled blocks reentry if the dispatcher call causes another focus
		// event on this box.
		if (blnIsObservedByIFrame && !blnFocusEventBeingHandled) {
			blnFocusEventBeingHandled = true;
			ClickDispatcher.L(this, ref flag);
			blnFocusEventBeingHandled = false;
		}
		base.OnGotFocus(point);
	}

	/// <summary>
	/// Compares against strPreviousText so repeated notifications for the same text return early.
	/// The later steps then run once per distinct value.
	/// </summary>
	protected sealed override void OnTextChanged(System.EventArgs e)
	{
		string text = string.Empty;
		if (blnIsObservedByIFrame && Parent != null && ifrIFrameOfParent == null) {
			ifrIFrameOfParent = ClickDispatcher.M(this);
		}
		// With a cap of 5 and text "abcdefg", text becomes "abcde". Assigning it re-enters this
		// method, which returns early because the length is now 5 and the value matches
		// strPreviousText. The outer call then goes on to notify.
		if (intMaxLengthLbl > 0) {
			if (Text.Length > intMaxLengthLbl) {
				text = Text.Substring(0, intMaxLengthLbl);
				if (text.CompareTo(strPreviousText) != 0) {
					strPreviousText = text;
					Text = text;
					text = string.Empty;
				}
				else {
					Text = strPreviousText;
					text = string.Empty;
					return;
				}
			}
			else if (Text.Length <= intMaxLengthLbl) {
				if (strPreviousText.CompareTo(Text) != 0) {
					strPreviousText = Text;
				}
				else {
					return;
				}
			}
		}
		else if (strPreviousText.CompareTo(Text) != 0) {
			strPreviousText = Text;
		}
		else {
			return;
		}
		// J3 runs before the base TextChanged handlers and ChangeNotifier.C after them, and only
		// once ifrIFrameOfParent has been resolved.
		if (ifrIFrameOfParent != null) {
			ifrIFrameOfParent.J3();
		}
		base.OnTextChanged(e);
		if (ifrIFrameOfParent != null) {
			ChangeNotifier.C(this);
		}
		return;
	}

	/// <summary>
	/// Nested counter: only the first call suspends layout. For example, two Begins followed by two
	/// Ends resume layout once, on the second End.
	/// </summary>
	public void BeginLayout()
	{
		intSuspendLayout++;
		if (intSuspendLayout == 1) {
			SuspendLayout();
		}
		return;
	}

	/// <summary>
	/// More Ends than Begins throws LimitFault after the counter has already gone negative.
	/// </summary>
	public void EndLayout()
	{
		intSuspendLayout--;
		if (intSuspendLayout < 0) {
			throw new LimitFault();
		}
		if (intSuspendLayout == 0) {
			ResumeLayout(true);
		}
		return;
	}

	public new void Paint(System.Drawing.Graphics point, System.Drawing.Rectangle point2)
	{
	}

	public void AddChild(IHostContainer point)
	{
		throw new LimitFault();
	}

	public void SetBackground(Color point)
	{
	}

	public int GetLayoutDepth()
	{
		return intSuspendLayout;
	}

	/// <summary>
	/// Hides the base member and always reports false.
	/// </summary>
	public new bool CanFocus()
	{
		return false;
	}

	public bool IsDropTarget()
	{
		return false;
	}

	/// <summary>
	/// Only the outermost call saves the current cursor and swaps in ProgramHost.BlankCursor. It
	/// then sends message 32 to the handle so WndProc applies the change.
	/// </summary>
	public void BeginCursorOverride()
	{
		intDisableCursorHashStack++;
		if (intDisableCursorHashStack == 1) {
			crrCursorByUserHash = crrCursorHash;
			crrCursorHash = ProgramHost.BlankCursor;
			if (Handle != System.IntPtr.Zero) {
				NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, new System.IntPtr(1));
			}
		}
	}

	/// <summary>
	/// Only the outermost call restores the saved cursor. An unmatched call throws LimitFault.
	/// </summary>
	public void EndCursorOverride()
	{
		intDisableCursorHashStack--;
		if (intDisableCursorHashStack < 0) {
			throw new LimitFault();
		}
		else if (intDisableCursorHashStack == 0) {
			crrCursorHash = crrCursorByUserHash;
			if (Handle != System.IntPtr.Zero) {
				NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, new System.IntPtr(1));
			}
		}
	}

	/// <summary>
	/// While an override is active, the cursor set by the caller is returned rather than the blank
	/// one.
	/// </summary>
	public Cursor GetCursor()
	{
		if (crrCursorHash == ProgramHost.BlankCursor) {
			return crrCursorByUserHash;
		}
		return crrCursorHash;
	}

	/// <summary>
	/// During an override, the cursor is stored only for restoring later. Otherwise it takes effect
	/// at once through message 32.
	/// </summary>
	public void SetCursor(Cursor point)
	{
		if (point == null) {
			throw new IndexFault();
		}
		if (point == ProgramHost.BlankCursor) {
			throw new IndexFault();
		}
		if (crrCursorHash == ProgramHost.BlankCursor) {
			crrCursorByUserHash = point;
			return;
		}
		crrCursorHash = point;
		if (Handle != System.IntPtr.Zero) {
			NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, new System.IntPtr(1));
		}
	}

	public int GetCursorDepth()
	{
		return intDisableCursorHashStack;
	}

	protected sealed override void WndProc(ref Message message)
	{
		int msg = message.Msg;
		// On message 32, the stored cursor is applied to Cursor before base processing, and only
		// when it differs from the current one.
		if (msg == 32) {
			if (Cursor != crrCursorHash) {
				Cursor = crrCursorHash;
			}
			base.WndProc(ref message);
		}
		else {
			base.WndProc(ref message);
		}
	}

	/// <summary>
	/// The registry starts with 1024 empty slots.
	/// </summary>
	static ManagedTextBox()
	{
		registryLock = new SpinLock();
		registeredBoxes = new ManagedTextBox[1024];
		for (int i = 0; i < registeredBoxes.Length; i++) {
			registeredBoxes[i] = null;
		}
	}

	/// <summary>
	/// Nesting depth of BeginCursorOverride calls. It is nonzero exactly while the blank cursor is
	/// active.
	/// </summary>
	private int intDisableCursorHashStack;

	/// <summary>
	/// Length cap applied by truncation in OnTextChanged; 0 disables it.
	/// </summary>
	private int intMaxLengthLbl;

	private ClickDispatcher ifrIFrameOfParent;

	private bool blnFocusEventBeingHandled;

	private int intSuspendLayout;

	private bool blnIsObservedByIFrame = true;

	private static SpinLock registryLock;

	private static ManagedTextBox[] registeredBoxes;

	private Cursor crrCursorHash = Cursors.Default;

	private Cursor crrCursorByUserHash = Cursors.Default;

	private bool blnVisible = true;

	private bool blnEnabled = true;

	/// <summary>
	/// Last text accepted by OnTextChanged, used to detect repeats and to restore the text when
	/// truncation yields the same value.
	/// </summary>
	private string strPreviousText = string.Empty;

	private bool blnAlwaysRightClick;

	/// <summary>
	/// A press is pending only when X and Y are non-negative; the initial (-1, -1) means no press
	/// is pending.
	/// </summary>
	private MouseEventArgs mmeaClicked = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
}
