using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Finestra base comune delle applicazioni
/// </summary>
abstract internal class ScreenFormBase :	Form,	IControlElement,
		System.Windows.Forms.IMessageFilter
{
	// Costanti codici messaggi e registrazione tasti Hot
	public const int WmUserBase = 0x0400;                   // WM_USER
	public const int CallbackMessageBase = 0x0800;
	public const int WmHotKey = 0x0312;                     // WM_HOTKEY
	public const int HotKeyId0 = 0x2710;
	public const int HotKeyId1 = 0x2711;
	public const int HotKeyId2 = 0x2712;
	public const int HotKeyId3 = 0x2713;
	public const int HotKeyId4 = 0x2714;
	public const int ModAlt = 0x0001;               // MOD_ALT
	public const int ModControl = 0x0002;           // MOD_CONTROL
	public const int ModShift = 0x0004;             // MOD_SHIFT
	public const int ModWin = 0x0008;               // MOD_WIN
	internal const int IconBig = 0x0080;            // WM_SETICON
	internal const int IconSmall = 0x0000;          // ICON_SMALL
	internal const int ModNone = 0x0000;
	internal const int WmSysCommand = 0x112;        // WM_SYSCOMMAND
	internal const int ScMaximize = 0xf030;         // SC_MAXIMIZE
	internal const int ScMinimize = 0xf020;         // SC_MINIMIZE
	internal const int ScRestore = 0xf120;          // SC_RESTORE
	// Tabella comandi instradati
	ValueSlot.ValueCallback[] handlers;
	// Identificativo di sincronizzazione corrente del loop
	int currentToken;
	// Contatore di inattività
	int idleTicks;
	// Sincronizzazione del loop
	CriticalLock loopLock;
	// Sincronizzazione instradamento dei comandi
	CriticalLock handlerLock;
	// Sospensione del layout durante la minimizzazione
	bool minimizedSuspend;
	// Contatore di occultamento del cursore
	int cursorHideCount;
	bool f1Down;
	bool f2Down;
	bool f3Down;
	bool f4Down;
	bool f5Down;
	bool f6Down;
	bool f7Down;
	bool f11Down;
	// Motore grafico e loop principale
	SplitPanelHost dispatcher;
	// Vero se l'icona è già stata applicata
	bool iconApplied;
	// Sincronizzazione cambio di stato della finestra
	protected bool layoutBusy;
	// Dato allegato al ciclo corrente
	protected object pendingState;
	// Temporizzatore dei cicli
	ConditionalTimer frameTimer;
	// Vero se la finestra è a schermo intero
	bool fullScreen;
	// Livello di nidificazione del layout
	int layoutDepth;
	bool drawOnlyWhenIdle;
	bool hotKeysEnabled;
	bool closeRequested;
	// Sincronizzazione registro statico delle finestre
	static CriticalLock registryLock;
	// Finestre contenute nel sistema, per poter passare i messaggi tra le finestre
	static ScreenFormBase[] forms;
	// Handle delle finestre contenute nel sistema, per poter passare i messaggi tra le finestre
	static System.IntPtr[] formHandles;
	abstract protected void HandleF1();
	abstract protected void HandleF2();
	abstract protected void HandleF3();
	abstract protected void HandleF4();
	abstract protected void HandleF5();
	abstract protected void HandleF6();
	abstract protected void HandleF7();
	abstract protected void HandleTick(object state);
	abstract protected void HandleUpdate(object state);
	abstract protected object CreateFrameState(bool p0, int p1, bool p2, int p3, int p4, bool p5, bool p6, bool p7, bool p8, bool p9);
	abstract protected void ProcessFrame(ref bool running);
	abstract protected InfoPanel[] GetRenderLayers();
	abstract protected InfoPanel[] GetOverlayLayers();
	static ScreenFormBase()
	{	// costruttore statico
		// Both static tables start with WmUserBase (1024) empty slots, and slot 0 stays empty
		// until the first form is constructed.
		registryLock = new CriticalLock();
		forms = new ScreenFormBase[WmUserBase];
		formHandles = new System.IntPtr[WmUserBase];
		for (int c = 0; c < forms.Length; c++)
		{
			forms[c] = null;
			formHandles[c] = System.IntPtr.Zero;
		}	// chiudi blocco for (int c = 0; c < forms.Length; c++)
	}	// chiudi blocco costruttore statico
	// Flag priorità alta del thread
	bool highPriority = true;
	// Flag una tantum di inizializzazione all'apertura della finestra
	bool firstLoad = true;
	// Cursore memorizzato della finestra
	Cursor savedCursor = Cursors.Default;
	// Cursore corrente della finestra
	Cursor currentCursor = Cursors.Default;
	// Vero se lo schermo deve restare acceso
	bool displayAlwaysOn = true;
	// Campi per memorizzare posizione e dimensione della finestra non a schermo intero
	int normalWidth = 1;
	int normalHeight = 1;
	int normalX = 1;
	int normalY = 1;
	// Visibilità e abilitazione dell'oggetto all'interno del suo contenitore
	bool shown = true;
	bool inputEnabled = true;
	// Memorizzo ultimo evento del mouse premuto
	MouseEventArgs lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
	/// <summary>
	/// Il valore presentation determina se la finestra parte a schermo intero, senza titolo, senza controlli e senza
	/// bordi; altrimenti è una finestra tradizionale ridimensionabile.
	/// </summary>
	public ScreenFormBase(bool presentation, bool drawOnlyWhenIdle, bool displayAlwaysOn, bool hotKeys, bool highPriority, bool timerOption, bool dispatcherOption, bool debugOverlay)
	{	// Costruttore
		string source;
		source = string.Empty;
		// Registration comes first, so later lookups through slot 0 can find this form even while
		// the rest of the constructor is still running.
		RegisterForm(this);
		Application.AddMessageFilter(this);
		this.highPriority = highPriority;
		if(this.highPriority)
		{	// if (highPriority)
			// When highPriority is set, the constructing thread keeps Highest priority for its
			// whole life. Otherwise StartLoop raises the priority and OnTimerComplete lowers it
			// back to Normal.
			Thread.CurrentThread.Priority = ThreadPriority.Highest;
		}	// chiudi blocco if (highPriority)
		hotKeysEnabled = hotKeys;
		loopLock = new CriticalLock();
		this.drawOnlyWhenIdle = drawOnlyWhenIdle;
		this.displayAlwaysOn = displayAlwaysOn;
		handlers = new ValueSlot.ValueCallback[WmUserBase];
		handlerLock = new CriticalLock();
		// Fornisco al form il disegno in proprio con doppio buffer
		SetStyle(ControlStyles.UserPaint, true);
		SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		// The three callbacks are the per-cycle tick, the end of cycle and the per-frame step; 50
		// and timerOption are passed through unchanged.
		frameTimer = new ConditionalTimer(new TimerCallback(OnTimerTick), new TimerCallback(OnTimerComplete), new ConditionalTimer.ConditionCallback(ProcessTimerFrame), 50, timerOption);
		AutoScaleMode = AutoScaleMode.Font;
		BackColor = Color.Black;
		DoubleBuffered = true;
		// The minimum size uses the same LayoutBandN and LayoutBandO limits that SetWidthSafe and
		// SetHeightSafe enforce with InvalidArgumentException. The maximum is the working area of the primary
		// screen.
		MinimumSize = new System.Drawing.Size(AppEnvironment.LayoutBandN, AppEnvironment.LayoutBandO);
		MaximumSize = new System.Drawing.Size(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height);
		Text = AppEnvironment.StartupArgument + "  -  v" + AppEnvironment.SecondaryArgument + "  Lite";
		StartPosition = FormStartPosition.Manual;
		AutoSize = false;
		if(presentation)
		{	// if (presentation)
			fullScreen = true;
			// Toglie le caption
			ControlBox = false;
			MaximizeBox = false;
			MinimizeBox = false;
			if(!AppEnvironment.IsMonoRuntime)
			{	// if (!AppEnvironment.IsMonoRuntime)
				ShowIcon = false;
			}	// chiudi blocco if (!AppEnvironment.IsMonoRuntime)
			// Toglie i bordi
			FormBorderStyle = FormBorderStyle.None;
			// Toglie la barra di ridimensionamento in basso a destra
			SizeGripStyle = SizeGripStyle.Hide;
			WindowState = FormWindowState.Normal;
			SetLocation(new Point(0, 0));
			SetWidthSafe(Screen.PrimaryScreen.WorkingArea.Width);
			SetHeightSafe(Screen.PrimaryScreen.WorkingArea.Height);
		}
		else
		{	// if (presentation)  else
			fullScreen = false;
			// Ripristina le caption
			ControlBox = true;
			MaximizeBox = true;
			MinimizeBox = true;
			if(!AppEnvironment.IsMonoRuntime)
			{	// if (!AppEnvironment.IsMonoRuntime)
				ShowIcon = true;
			}	// chiudi blocco if (!AppEnvironment.IsMonoRuntime)
			// Ripristina i bordi ridimensionabili
			FormBorderStyle = FormBorderStyle.Sizable;
			// Ripristina la barra di ridimensionamento in basso a destra
			SizeGripStyle = SizeGripStyle.Auto;
			WindowState = FormWindowState.Normal;
			// normalX and normalY still hold their initial value 1 here, so a windowed start is
			// placed at (1,1) before the stored bounds are reset to (0,0) below.
			SetLocation(new Point(normalX, normalY));
			SetWidthSafe(Screen.PrimaryScreen.WorkingArea.Width);
			// In windowed mode the height is one pixel less than the working area, and the same
			// minus-one rule is used everywhere the window is clamped.
			SetHeightSafe(Screen.PrimaryScreen.WorkingArea.Height - 1);
		}	// chiudi blocco if (presentation)  else
		// Memorizzo larghezza, altezza, ascissa e ordinata della finestra
		normalWidth = Screen.PrimaryScreen.WorkingArea.Width;
		normalHeight = Screen.PrimaryScreen.WorkingArea.Height - 1;
		normalX = 0;
		normalY = 0;
		// Aggiungo il motore grafico e il loop principale
		dispatcher = SplitPanelHost.Create(this, new Point(0, 0), (fullScreen ? Size : ClientSize), true, true, false, dispatcherOption);
		dispatcher.SetPrimaryItems(GetRenderLayers());
		dispatcher.SetSecondaryItems(GetOverlayLayers());
		if(debugOverlay)
		{	// if (debugOverlay)
			dispatcher.CollapseOrExpandRight();
		}	// chiudi blocco if (debugOverlay)
		// Creo la cartella dati locale dell'applicazione e la sua cartella temporanea
		source = AppEnvironment.StartupArgument.Replace(' ', '_');
		source = AppEnvironment.TempFolderPath + source + "\\";
		if(source != string.Empty)
		{	// if (source != string.Empty)
			try
			{	// start blocco try
				if(!AppEnvironment.DirectoryExistsSafe(source))
				{
					Directory.CreateDirectory(source);
				}
				AppEnvironment.PendingMessage = source + "temp\\";
				if(!AppEnvironment.DirectoryExistsSafe(AppEnvironment.PendingMessage))
				{
					Directory.CreateDirectory(AppEnvironment.PendingMessage);
				}
			}	// chiudi blocco try
			catch(Exception)
			{	// start trappola catch (Exception)
				// If either folder cannot be created, LastFolder is left empty instead of pointing
				// to a folder that may not exist.
				AppEnvironment.PendingMessage = string.Empty;
			}	// chiudi blocco trappola catch (Exception)
		}	// chiudi blocco if (source != string.Empty)
	}	// chiudi blocco costruttore
	static private void RegisterForm(ScreenFormBase form)
	{	// static metodo void RegisterForm  (form ScreenFormBase)
		int token;
		token = 0;
		ScreenFormBase[] oldForms;
		oldForms = null;
		if(form == null)
		{	// if (form == null)
			throw new InvalidArgumentException();
		}	// chiudi blocco if (form == null)
		try
		{	// start blocco try
			// Registration of the static table is serialized by registryLock, and the token must
			// be non-zero before the table is touched.
			do
			{
				registryLock.TryEnter(ref token);
			} while(token == 0);
			// A form already present raises InvalidStateException. The catch below absorbs it after releasing
			// the lock, so a duplicate registration returns without any visible error.
			for(int c = 0; c < forms.Length; c++)
			{
				if((object)forms[c] == form)
				{
					throw new InvalidStateException();
				}
			}	// chiudi blocco for (int c = 0; c < forms.Length; c++)
			for(int c = 0; c < forms.Length; c++)
			{
				// Slot 0 receives the first form registered, and RegisterMessageHandler,
				// PostToWindow and GetPrimaryForm treat that form as the main window.
				if(forms[c] == null)
				{
					forms[c] = form;
					// Reading Handle forces creation of the native window, so the window exists
					// before the constructor configures it.
					formHandles[c] = form.Handle;
					registryLock.Exit(token);
					return;
				}
			}	// chiudi blocco for (int c = 0; c < forms.Length; c++)
			// The table is full, so it grows by 1024 slots and the new form goes into the first
			// new slot.
			oldForms = forms;
			forms = new ScreenFormBase[oldForms.Length + WmUserBase];
			for(int c = 0; c < oldForms.Length; c++)
			{
				forms[c] = oldForms[c];
				oldForms[c] = null;
			}	// chiudi blocco for (int c = 0; c < oldForms.Length; c++)
			forms[oldForms.Length] = form;
			for(int c = oldForms.Length + 1; c < forms.Length; c++)
			{
				forms[c] = null;
			}	// chiudi blocco for (int c = oldForms.Length + 1; c < forms.Length; c++)
			oldForms = null;
			registryLock.Exit(token);
		}	// chiudi blocco try
		catch(Exception)
		{	// start trappola catch (Exception)
			if(token != 0)
			{	// if (token != 0)
				registryLock.Exit(token);
			}	// chiudi blocco if (token != 0)
		}	// chiudi blocco trappola catch (Exception)
	}	// chiudi blocco static void RegisterForm  (form ScreenFormBase)
	internal void RequestClose()
	{	// metodo void RequestClose
		closeRequested = true;
		Close();
	}	// chiudi blocco internal void RequestClose()
	internal bool IsPaused()
	{	// metodo bool IsPaused
		return dispatcher.IsReversedLayout();
	}	// chiudi blocco internal bool IsPaused()
	internal void SuspendEngine()
	{	// metodo void SuspendEngine
		dispatcher.CollapseOrExpandLeft();
	}	// chiudi blocco internal void SuspendEngine()
	internal void ResumeEngine()
	{	// metodo void ResumeEngine
		dispatcher.CollapseOrExpandRight();
	}	// chiudi blocco internal void ResumeEngine()
	internal void BeginEngine()
	{	// metodo void BeginEngine
		dispatcher.EnsureExpanded();
	}	// chiudi blocco internal void BeginEngine()
	internal void EnableEngine()
	{	// metodo void EnableEngine
		dispatcher.ShowLeftPane();
	}	// chiudi blocco internal void EnableEngine()
	internal void DisableEngine()
	{	// metodo void DisableEngine
		dispatcher.ShowRightPane();
	}	// chiudi blocco internal void DisableEngine()
	internal void ResetEngine()
	{	// metodo void ResetEngine
		dispatcher.MaximizeLeftPane();
	}	// chiudi blocco internal void ResetEngine()
	internal void PauseInput()
	{	// metodo void PauseInput
		dispatcher.MaximizeRightPane();
	}	// chiudi blocco internal void PauseInput()
	/// <summary>
	/// Ritorna la posizione di questo oggetto
	/// </summary>
	public	Point GetLocation()
	{
		return Location;
	}	// chiudi blocco public Point GetLocation()
	/// <summary>
	/// Ritorna la dimensione di questo oggetto
	/// </summary>
	public	Size GetSize()
	{
		return Size;
	}	// chiudi blocco public Size GetSize()
	/// <summary>
	/// Assegna la posizione di questo oggetto
	/// </summary>
	public	void SetLocation(Point location)
	{
		Location = location;
	}	// chiudi blocco public void SetLocation  (location Point)
	/// <summary>
	/// The window accepts exactly one child, a SplitPanelHost; anything else, a null control or
	/// a second control raises InvalidStateException. The child's nesting count must equal layoutDepth, or
	/// layoutDepth + 1 when it is an IDisplayable whose CanRender is true. Otherwise InvalidArgumentException is raised.
	/// </summary>
	protected sealed override void OnControlAdded(ControlEventArgs e)
	{	// Override protected void OnControlAdded
		base.OnControlAdded(e);
		if(e.Control != null)
		{	// if (e.Control != null)
			if(e.Control is SplitPanelHost)
			{	// if (e.Control is SplitPanelHost)
				if(this.Controls.Count > 1)
				{	// if (this.Controls.Count > 1)
					throw new InvalidStateException();
				}	// chiudi blocco if (this.Controls.Count > 1)
				if(layoutDepth != (e.Control as IControlElement).GetKind() && !(e.Control is IDisplayable))
				{
					throw new InvalidArgumentException();
				}
				if(layoutDepth != (e.Control as IControlElement).GetKind() - 1 && e.Control is IDisplayable && (e.Control as IDisplayable).CanRender())
				{
					throw new InvalidArgumentException();
				}
				if(layoutDepth != (e.Control as IControlElement).GetKind() && e.Control is IDisplayable && !(e.Control as IDisplayable).CanRender())
				{
					throw new InvalidArgumentException();
				}
			}	// chiudi blocco if (e.Control is SplitPanelHost)
			else
			{	// if (e.Control is SplitPanelHost)  else
				throw new InvalidStateException();
			}	// chiudi blocco if (e.Control is SplitPanelHost)  else
		}	// chiudi blocco if (e.Control != null)
		else
		{	// if (e.Control != null)  else
			throw new InvalidStateException();
		}	// chiudi blocco if (e.Control != null)  else
	}	// chiudi blocco protected sealed override void OnControlAdded  (e ControlEventArgs)
	/// <summary>
	/// The form paints nothing itself, and with AllPaintingInWmPaint the background erase is empty
	/// too, so all drawing comes from the child dispatcher.
	/// </summary>
	protected sealed override void OnPaint(PaintEventArgs e)
	{	// Override protected void OnPaint
	}	// chiudi blocco protected sealed override void OnPaint  (e PaintEventArgs)
	protected sealed override void OnPaintBackground(PaintEventArgs e)
	{	// Override protected void OnPaintBackground
	}	// chiudi blocco protected sealed override void OnPaintBackground  (e PaintEventArgs)
	/// <summary>
	/// Assegna la dimensione di questo oggetto
	/// </summary>
	public	void SetSizeSafe(Size size)
	{
		// Width and height are set inside one BeginUpdate/EndUpdate pair, so layout resumes only
		// once.
		if(size.Width != GetWidth() || size.Height != GetHeight())
		{	// if (size.Width != GetWidth() || size.Height != GetHeight())
			BeginUpdate();
			SetWidthSafe(size.Width);
			SetHeightSafe(size.Height);
			EndUpdate();
		}	// chiudi blocco if (size.Width != GetWidth() || size.Height != GetHeight())
	}	// chiudi blocco public void SetSizeSafe  (size Size)
	/// <summary>
	/// Assegna la larghezza di questo oggetto
	/// </summary>
	public	void SetWidthSafe(int width)
	{
		// Widths below LayoutBandN raise InvalidArgumentException. An unchanged width does nothing.
		if(width < AppEnvironment.LayoutBandN)
		{	// if (width < AppEnvironment.LayoutBandN)
			throw new InvalidArgumentException();
		}	// chiudi blocco if (width < AppEnvironment.LayoutBandN)
		if(width != GetWidth())
		{	// if (width != GetWidth())
			BeginUpdate();
			Width = width;
			EndUpdate();
		}	// chiudi blocco if (width != GetWidth())
	}	// chiudi blocco public void SetWidthSafe  (width int)
	/// <summary>
	/// Assegna l'altezza di questo oggetto
	/// </summary>
	public	void SetHeightSafe(int height)
	{
		// Heights below LayoutBandO raise InvalidArgumentException. An unchanged height does nothing.
		if(height < AppEnvironment.LayoutBandO)
		{	// if (height < AppEnvironment.LayoutBandO)
			throw new InvalidArgumentException();
		}	// chiudi blocco if (height < AppEnvironment.LayoutBandO)
		if(height != GetHeight())
		{	// if (height != GetHeight())
			BeginUpdate();
			Height = height;
			EndUpdate();
		}	// chiudi blocco if (height != GetHeight())
	}	// chiudi blocco public void SetHeightSafe  (height int)
	/// <summary>
	/// Ritorna la larghezza di questo oggetto
	/// </summary>
	public	int GetWidth()
	{
		return Width;
	}	// chiudi blocco public int GetWidth()
	/// <summary>
	/// Ritorna l'altezza di questo oggetto
	/// </summary>
	public	int GetHeight()
	{
		return Height;
	}	// chiudi blocco public int GetHeight()
	/// <summary>
	/// Ritorna vero se l'oggetto è visibile all'interno del suo contenitore
	/// </summary>
	public	bool IsShown()
	{
		return shown;
	}	// chiudi blocco public bool IsShown()
	/// <summary>
	/// Imposta l'oggetto come visibile all'interno del suo contenitore
	/// </summary>
	public	void MakeVisible()
	{
		// The flag and Visible change together, and only when the state actually changes.
		if(!shown)
		{	// if (!shown)
			shown = true;
			Visible = true;
		}	// chiudi blocco if (!shown)
	}	// chiudi blocco public void MakeVisible()
	/// <summary>
	/// Imposta l'oggetto come non visibile all'interno del suo contenitore
	/// </summary>
	public	void MakeHidden()
	{
		if(shown)
		{	// if (shown)
			shown = false;
			Visible = false;
		}	// chiudi blocco if (shown)
	}	// chiudi blocco public void MakeHidden()
	/// <summary>
	/// Inverte lo stato di visibilità dell'oggetto all'interno del suo contenitore
	/// </summary>
	public	void ToggleShown()
	{
		if(!shown)
		{	// if (!shown)
			MakeVisible();
		}	// chiudi blocco if (!shown)
		else
		{	// if (!shown)  else
			MakeHidden();
		}	// chiudi blocco if (!shown)  else
	}	// chiudi blocco public void ToggleShown()
	/// <summary>
	/// Assegna lo stato di visibilità dell'oggetto all'interno del suo contenitore
	/// </summary>
	public	void SetShown(bool value)
	{
		if(value)
		{	// if (value)
			MakeVisible();
		}	// chiudi blocco if (value)
		else
		{	// if (value)  else
			MakeHidden();
		}	// chiudi blocco if (value)  else
	}	// chiudi blocco public void SetShown  (value bool)
	/// <summary>
	/// Ritorna vero se l'oggetto è abilitato
	/// </summary>
	public	bool IsEnabledState()
	{
		return Enabled;
	}	// chiudi blocco public bool IsEnabledState()
	/// <summary>
	/// Ritorna vero se l'oggetto è visibile all'interno dello schermo
	/// </summary>
	public	bool IsVisible()
	{
		return Visible;
	}	// chiudi blocco public bool IsVisible()
	/// <summary>
	/// Ritorna vero se l'input dell'oggetto è abilitato
	/// </summary>
	public	bool IsInputEnabled()
	{
		return inputEnabled;
	}	// chiudi blocco public bool IsInputEnabled()
	/// <summary>
	/// Imposta l'oggetto come abilitato
	/// </summary>
	public	void EnableInput()
	{
		// The flag and Enabled change together, and only when the state actually changes.
		if(!inputEnabled)
		{	// if (!inputEnabled)
			inputEnabled = true;
			Enabled = true;
		}	// chiudi blocco if (!inputEnabled)
	}	// chiudi blocco public void EnableInput()
	/// <summary>
	/// Imposta l'oggetto come non abilitato
	/// </summary>
	public	void DisableInput()
	{
		if(inputEnabled)
		{	// if (inputEnabled)
			inputEnabled = false;
			Enabled = false;
		}	// chiudi blocco if (inputEnabled)
	}	// chiudi blocco public void DisableInput()
	/// <summary>
	/// Inverte lo stato di abilitazione all'uso dell'oggetto
	/// </summary>
	public	void ToggleInput()
	{
		if(!inputEnabled)
		{	// if (!inputEnabled)
			EnableInput();
		}	// chiudi blocco if (!inputEnabled)
		else
		{	// if (!inputEnabled)  else
			DisableInput();
		}	// chiudi blocco if (!inputEnabled)  else
	}	// chiudi blocco public void ToggleInput()
	/// <summary>
	/// Assegna lo stato di abilitazione all'uso dell'oggetto
	/// </summary>
	public	void SetInputEnabled(bool value)
	{
		if(value)
		{	// if (value)
			EnableInput();
		}	// chiudi blocco if (value)
		else
		{	// if (value)  else
			DisableInput();
		}	// chiudi blocco if (value)  else
	}	// chiudi blocco public void SetInputEnabled  (value bool)
	protected sealed override void OnLoad(EventArgs e)
	{	// Override protected void OnLoad
		int token;
		token = 0;
		// Imposto i tasti di scelta rapida
		KeyPreview = true;
		// Imposto la finestra in primo piano rispetto le altre
		BringToFront();
		// Inizializzazione una tantum
		if (firstLoad)
		{	// if (firstLoad)
			firstLoad = false;
			// Aggiunta tasti hot ausiliari
			if (hotKeysEnabled)
			{	// if (hotKeysEnabled)
				// Print Screen is registered alone and with Alt, Ctrl, Shift and Win, using ids
				// 0x2710 to 0x2714. WndProc recognizes these same ids.
				NativeMethods.RegisterHotKeySafe(Handle, HotKeyId0, ModNone, Keys.Snapshot);
				NativeMethods.RegisterHotKeySafe(Handle, HotKeyId1, ModAlt, Keys.Snapshot);
				NativeMethods.RegisterHotKeySafe(Handle, HotKeyId2, ModControl, Keys.Snapshot);
				NativeMethods.RegisterHotKeySafe(Handle, HotKeyId3, ModShift, Keys.Snapshot);
				NativeMethods.RegisterHotKeySafe(Handle, HotKeyId4, ModWin, Keys.Snapshot);
			}	// chiudi blocco if (hotKeysEnabled)
			// Spins until the loop lock is obtained, then starts the first cycle with no attached
			// state. All of this happens only on the first load.
			do
			{
				token = 0;
			} while (!TryAcquireToken(ref token));
			StartLoop(null,	token);
		}	// chiudi blocco if (firstLoad)
		base.OnLoad(e);
	}	// chiudi blocco protected sealed override void OnLoad  (e EventArgs)
	protected void ApplyWindowIcon(Bitmap bitmap)
	{	// metodo void ApplyWindowIcon
		System.IntPtr source;
		source = System.IntPtr.Zero;
		Icon icon;
		icon = null;
		// Cambio l'icona a quella desiderata
		if(!AppEnvironment.IsMonoRuntime && bitmap != null && !iconApplied)
		{	// start blocco if (!AppEnvironment.IsMonoRuntime && bitmap != null && !iconApplied)
			iconApplied = true;
			try
			{	// start blocco try
				// Cambio l'icona sulla taskbar
				source = bitmap.GetHicon();
				icon = Icon.FromHandle(source);
				Icon = icon;

				// Cambio l'icona sulla finestra
				while(System.IntPtr.Zero == NativeMethods.PostMessageSafe(Handle, 0x0080, (System.IntPtr) (0x0000), source))
				{
					ThreadYielder.Wait(10);
				}
				while(System.IntPtr.Zero == NativeMethods.PostMessageSafe(Handle, 0x0080, (System.IntPtr) (0x0000), source))
				{
					ThreadYielder.Wait(10);
				}
				// The bitmap is disposed only after the icon handle has been taken from it, and
				// any failure is ignored.
				bitmap.Dispose();
				bitmap = null;
			}	// chiudi blocco try
			catch(Exception)
			{	// start trappola catch (Exception)
			}	// chiudi blocco trappola catch (Exception)
		}	// chiudi blocco if (!AppEnvironment.IsMonoRuntime && bitmap != null && !iconApplied)
	}	// chiudi blocco protected void ApplyWindowIcon(Bitmap bitmap)
	protected sealed override void OnKeyDown(KeyEventArgs e)
	{	// Override protected void OnKeyDown
		// KeyData must match exactly, so a function key combined with a modifier (for example
		// Shift+F1) is not caught here and goes to the dispatcher. Each flag stays set until key
		// up, so auto-repeat runs the action only once per press.
		if(e.KeyData == Keys.F1)
		{	// if (e.KeyData == Keys.F1)
			if(!f1Down)
			{	// if (!f1Down)
				f1Down = true;
				HandleF1();
			}	// chiudi blocco if (!f1Down)
			e.SuppressKeyPress = true;
			return;
		}	// chiudi blocco if (e.KeyData == Keys.F1)
		if(e.KeyData == Keys.F2)
		{	// if (e.KeyData == Keys.F2)
			if(!f2Down)
			{	// if (!f2Down)
				f2Down = true;
				HandleF2();
			}	// chiudi blocco if (!f2Down)
			e.SuppressKeyPress = true;
			return;
		}	// chiudi blocco if (e.KeyData == Keys.F2)
		if(e.KeyData == Keys.F3)
		{	// if (e.KeyData == Keys.F3)
			if(!f3Down)
			{	// if (!f3Down)
				f3Down = true;
				HandleF3();
			}	// chiudi blocco if (!f3Down)
			e.SuppressKeyPress = true;
			return;
		}	// chiudi blocco if (e.KeyData == Keys.F3)
		if(e.KeyData == Keys.F4)
		{	// if (e.KeyData == Keys.F4)
			if(!f4Down)
			{	// if (!f4Down)
				f4Down = true;
				HandleF4();
			}	// chiudi blocco if (!f4Down)
			e.SuppressKeyPress = true;
			return;
		}	// chiudi blocco if (e.KeyData == Keys.F4)
		if(e.KeyData == Keys.F5)
		{	// if (e.KeyData == Keys.F5)
			if(!f5Down)
			{	// if (!f5Down)
				f5Down = true;
				HandleF5();
			}	// chiudi blocco if (!f5Down)
			e.SuppressKeyPress = true;
			return;
		}	// chiudi blocco if (e.KeyData == Keys.F5)
		if(e.KeyData == Keys.F6)
		{	// if (e.KeyData == Keys.F6)
			if(!f6Down)
			{	// if (!f6Down)
				f6Down = true;
				HandleF6();
			}	// chiudi blocco if (!f6Down)
			e.SuppressKeyPress = true;
			return;
		}	// chiudi blocco if (e.KeyData == Keys.F6)
		if(e.KeyData == Keys.F7)
		{	// if (e.KeyData == Keys.F7)
			if(!f7Down)
			{	// if (!f7Down)
				f7Down = true;
				HandleF7();
			}	// chiudi blocco if (!f7Down)
			e.SuppressKeyPress = true;
			return;
		}	// chiudi blocco if (e.KeyData == Keys.F7)
		if(e.KeyData == Keys.F11)
		{	// if (e.KeyData == Keys.F11)
			if(!f11Down)
			{	// if (!f11Down)
				f11Down = true;
				// F11 switches between full screen and windowed mode.
				ToggleFullScreen();
			}	// chiudi blocco if (!f11Down)
			e.SuppressKeyPress = true;
			return;
		}	// chiudi blocco if (e.KeyData == Keys.F11)
		// Trasmetto il comando per il trattamento interno
		dispatcher.HandleKeyDown(e);
	}	// chiudi blocco protected sealed override void OnKeyDown  (e KeyEventArgs)
	protected sealed override void OnKeyUp(KeyEventArgs e)
	{	// Override protected void OnKeyUp
		// Releasing a function key re-arms its action, and the key up is not passed to the
		// dispatcher.
		if(e.KeyData == Keys.F1)
		{	// if (e.KeyData == Keys.F1)
			f1Down = false;
			e.SuppressKeyPress = true;
			return;
		}	// chiudi blocco if (e.KeyData == Keys.F1)
		if(e.KeyData == Keys.F2)
		{	// if (e.KeyData == Keys.F2)
			f2Down = false;
			e.SuppressKeyPress = true;
			return;
		}	// chiudi blocco if (e.KeyData == Keys.F2)
		if(e.KeyData == Keys.F3)
		{	// if (e.KeyData == Keys.F3)
			f3Down = false;
			e.SuppressKeyPress = true;
			return;
		}	// chiudi blocco if (e.KeyData == Keys.F3)
		if(e.KeyData == Keys.F4)
		{	// if (e.KeyData == Keys.F4)
			f4Down = false;
			e.SuppressKeyPress = true;
			return;
		}	// chiudi blocco if (e.KeyData == Keys.F4)
		if(e.KeyData == Keys.F5)
		{	// if (e.KeyData == Keys.F5)
			f5Down = false;
			e.SuppressKeyPress = true;
			return;
		}	// chiudi blocco if (e.KeyData == Keys.F5)
		if(e.KeyData == Keys.F6)
		{	// if (e.KeyData == Keys.F6)
			f6Down = false;
			e.SuppressKeyPress = true;
			return;
		}	// chiudi blocco if (e.KeyData == Keys.F6)
		if(e.KeyData == Keys.F7)
		{	// if (e.KeyData == Keys.F7)
			f7Down = false;
			e.SuppressKeyPress = true;
			return;
		}	// chiudi blocco if (e.KeyData == Keys.F7)
		if(e.KeyData == Keys.F11)
		{	// if (e.KeyData == Keys.F11)
			f11Down = false;
			e.SuppressKeyPress = true;
			return;
		}	// chiudi blocco if (e.KeyData == Keys.F11)
		// Trasmetto il comando per il trattamento interno
		dispatcher.HandleKeyUp(e);
	}	// chiudi blocco protected sealed override void OnKeyUp  (e KeyEventArgs)
	internal void RefreshView()
	{	// metodo void RefreshView
		dispatcher.RefreshVisiblePane();
	}	// chiudi blocco internal void RefreshView()

	// Ritorna vero se il contenitore dell'oggetto grafico non è visibile
	protected bool IsHiddenInParent(InfoPanel page)
	{	// metodo bool IsHiddenInParent  (page InfoPanel)
		// The page's Parent must be a CollapsiblePanel; the result is the negation of IsPressed() on that
		// parent.
		return !((page.Parent as CollapsiblePanel).IsPressed());
	}	// chiudi blocco protected bool IsHiddenInParent  (page InfoPanel)
	/// <summary>
	/// Minimizza la finestra dell'applicazione
	/// </summary>
	internal	void MinimizeWindow()
	{
		WindowState = FormWindowState.Minimized;
	}	// chiudi blocco internal void MinimizeWindow()
	/// <summary>
	/// Passa la finestra allo stato di schermo intero
	/// </summary>
	internal  void EnterFullScreen()
	{
		// Se la finestra non sta cambiando stato e non è già a schermo intero
		if(!layoutBusy && !fullScreen)
		{	// if (!layoutBusy && !fullScreen)
			// Imposto la flag di sincronizzazione
			layoutBusy = true;
			// Sospendo il layout interno durante il cambio di stato
			BeginUpdate();
			if(ControlBox)
			{	// if (ControlBox)
				ControlBox = false;
			}	// chiudi blocco if (ControlBox)
			if(MaximizeBox)
			{	// if (MaximizeBox)
				MaximizeBox = false;
			}	// chiudi blocco if (MaximizeBox)
			if(MinimizeBox)
			{	// if (MinimizeBox)
				MinimizeBox = false;
			}	// chiudi blocco if (MinimizeBox)
			if(!AppEnvironment.IsMonoRuntime && ShowIcon)
			{	// if (!AppEnvironment.IsMonoRuntime && ShowIcon)
				ShowIcon = false;
			}	// chiudi blocco if (!AppEnvironment.IsMonoRuntime && ShowIcon)
			// Toglie i bordi
			if(FormBorderStyle != FormBorderStyle.None)
			{	// if (FormBorderStyle != FormBorderStyle.None)
				FormBorderStyle = FormBorderStyle.None;
			}	// chiudi blocco if (FormBorderStyle != FormBorderStyle.None)
			// Toglie la barra di ridimensionamento in basso a destra
			if(SizeGripStyle != SizeGripStyle.Hide)
			{	// if (SizeGripStyle != SizeGripStyle.Hide)
				SizeGripStyle = SizeGripStyle.Hide;
			}	// chiudi blocco if (SizeGripStyle != SizeGripStyle.Hide)
			// Verifico l'ascissa e l'ordinata, carico
			if(GetLocation() != new Point(0, 0))
			{	// if (GetLocation() != new Point(0, 0))
				SetLocation(new Point(0, 0));
			}	// chiudi blocco if (GetLocation() != new Point(0, 0))
			// Pongo il nuovo stato nella flag
			fullScreen = true;
			// Verifico la larghezza e l'altezza, carico
			if(GetSize() != new System.Drawing.Size(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height))
			{	// if (GetSize() != schermo)
				SetSizeSafe(new System.Drawing.Size(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height));
			}	// chiudi blocco if (GetSize() != schermo)
			// Minimizzo e ripristino per azzerare la spaziatura interna lasciata dal cambiamento di stato precedente
			WindowState = FormWindowState.Minimized;
			WindowState = FormWindowState.Normal;
			BringToFront();
			// Ripristino il layout interno
			dispatcher.SetSize(Size);
			// Rilascio la flag di sincronizzazione
			layoutBusy = false;
			EndUpdate();
		}	// chiudi blocco if (!layoutBusy && !fullScreen)
	}	// chiudi blocco internal void EnterFullScreen()
	/// <summary>
	/// Ritorna la larghezza dell'area di lavoro dello schermo
	/// </summary>
	internal	static int GetScreenWidth()
	{
		return Screen.PrimaryScreen.WorkingArea.Width;
	}	// chiudi blocco internal static int GetScreenWidth()
	/// <summary>
	/// Ritorna l'altezza dell'area di lavoro dello schermo
	/// </summary>
	internal	static int GetScreenHeight()
	{
		return Screen.PrimaryScreen.WorkingArea.Height;
	}	// chiudi blocco internal static int GetScreenHeight()
	/// <summary>
	/// Ritorna vero se la finestra è a schermo intero
	/// </summary>
	internal	bool IsFullScreen()
	{
		return fullScreen;
	}	// chiudi blocco internal bool IsFullScreen()
	/// <summary>
	/// Alterna lo stato della finestra tra schermo intero e normale
	/// </summary>
	protected void ToggleFullScreen()
	{	// metodo void ToggleFullScreen
		if(!fullScreen)
		{	// if (!fullScreen)
			// Passo in stato schermo intero
			EnterFullScreen();
		}	// chiudi blocco if (!fullScreen)
		else
		{	// if (!fullScreen)  else
			// Passo in stato normale
			ExitFullScreen();
		}	// chiudi blocco if (!fullScreen)  else
	}	// chiudi blocco protected void ToggleFullScreen()
	internal	bool IsRenderReady()
	{
		return dispatcher.IsTransitioning();
	}	// chiudi blocco internal bool IsRenderReady()
	internal	bool IsUpdateReady()
	{
		return dispatcher.IsFolded();
	}	// chiudi blocco internal bool IsUpdateReady()
	/// <summary>
	/// Passa la finestra allo stato di visualizzazione normale
	/// </summary>
	internal void ExitFullScreen()
	{	// metodo void ExitFullScreen
		// Se la finestra non sta cambiando stato ed è a schermo intero
		if(!layoutBusy && fullScreen)
		{	// if (!layoutBusy && fullScreen)
			// Imposto la flag di sincronizzazione
			layoutBusy = true;
			// Pongo il nuovo stato nella flag
			fullScreen = false;
			// Minimizzo e ripristino per azzerare la spaziatura interna lasciata dal cambiamento di stato precedente
			WindowState = FormWindowState.Minimized;
			WindowState = FormWindowState.Normal;
			BringToFront();
			// Sospendo il layout interno durante il cambio di stato
			BeginUpdate();
			if(FormBorderStyle != FormBorderStyle.Sizable)
			{	// if (FormBorderStyle != FormBorderStyle.Sizable)
				FormBorderStyle = FormBorderStyle.Sizable;
			}	// chiudi blocco if (FormBorderStyle != FormBorderStyle.Sizable)
			if(SizeGripStyle != SizeGripStyle.Auto)
			{	// if (SizeGripStyle != SizeGripStyle.Auto)
				SizeGripStyle = SizeGripStyle.Auto;
			}	// chiudi blocco if (SizeGripStyle != SizeGripStyle.Auto)
			if(ControlBox == false)
			{	// if (ControlBox == false)
				ControlBox = true;
			}	// chiudi blocco if (ControlBox == false)
			if(MaximizeBox == false)
			{	// if (MaximizeBox == false)
				MaximizeBox = true;
			}	// chiudi blocco if (MaximizeBox == false)
			if(MinimizeBox == false)
			{	// if (MinimizeBox == false)
				MinimizeBox = true;
			}	// chiudi blocco if (MinimizeBox == false)
			if(!AppEnvironment.IsMonoRuntime && ShowIcon == false)
			{	// if (!AppEnvironment.IsMonoRuntime && ShowIcon == false)
				ShowIcon = true;
			}	// chiudi blocco if (!AppEnvironment.IsMonoRuntime && ShowIcon == false)
			// Verifico la larghezza e l'altezza, carico
			if(GetSize() != new System.Drawing.Size(normalWidth, normalHeight))
			{	// if (GetSize() != new Size(normalWidth, normalHeight))
				SetSizeSafe(new System.Drawing.Size(normalWidth, normalHeight));
				if(GetWidth() > Screen.PrimaryScreen.WorkingArea.Width && GetHeight() > Screen.PrimaryScreen.WorkingArea.Height - 1)
				{
					SetSizeSafe(new System.Drawing.Size(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height - 1));
					normalWidth = Screen.PrimaryScreen.WorkingArea.Width;
					normalHeight = Screen.PrimaryScreen.WorkingArea.Height - 1;
				}	// chiudi blocco if (larghezza e altezza oltre lo schermo)
				else
				if(GetWidth() > Screen.PrimaryScreen.WorkingArea.Width)
				{	// if (GetWidth() > Screen.PrimaryScreen.WorkingArea.Width)
					SetSizeSafe(new System.Drawing.Size(Screen.PrimaryScreen.WorkingArea.Width, normalHeight));
					normalWidth = Screen.PrimaryScreen.WorkingArea.Width;
				}	// chiudi blocco if (GetWidth() > Screen.PrimaryScreen.WorkingArea.Width)
				else
				if(GetHeight() > Screen.PrimaryScreen.WorkingArea.Height - 1)
				{	// if (GetHeight() > Screen.PrimaryScreen.WorkingArea.Height - 1)
					SetSizeSafe(new System.Drawing.Size(normalWidth, Screen.PrimaryScreen.WorkingArea.Height - 1));
					normalHeight = Screen.PrimaryScreen.WorkingArea.Height - 1;
				}	// chiudi blocco if (GetHeight() > Screen.PrimaryScreen.WorkingArea.Height - 1)
			}	// chiudi blocco if (GetSize() != new Size(normalWidth, normalHeight))
			// Verifico l'ascissa e l'ordinata, carico
			if(GetLocation() != new System.Drawing.Point(normalX, normalY))
			{	// if (GetLocation() != new Point(normalX, normalY))
				SetLocation(new System.Drawing.Point(normalX, normalY));
				if(normalX + GetWidth() > Screen.PrimaryScreen.WorkingArea.Width)
				{	// if (normalX + GetWidth() > Screen.PrimaryScreen.WorkingArea.Width)
					if(normalY + GetHeight() > Screen.PrimaryScreen.WorkingArea.Height)
					{	// if (normalY + GetHeight() > Screen.PrimaryScreen.WorkingArea.Height)
						SetLocation(new System.Drawing.Point(Screen.PrimaryScreen.WorkingArea.Width - GetWidth(), Screen.PrimaryScreen.WorkingArea.Height - GetHeight()));
						normalY = Screen.PrimaryScreen.WorkingArea.Height - GetHeight();
					}	// chiudi blocco if (normalY + GetHeight() > Screen.PrimaryScreen.WorkingArea.Height)
					else
					if(normalY < 0)
					{	// if (normalY < 0)
						SetLocation(new System.Drawing.Point(Screen.PrimaryScreen.WorkingArea.Width - GetWidth(), 0));
						normalY = 0;
					}	// chiudi blocco if (normalY < 0)
					else
					{	// if (normalY < 0)  else
						SetLocation(new System.Drawing.Point(Screen.PrimaryScreen.WorkingArea.Width - GetWidth(), normalY));
					}	// chiudi blocco if (normalY < 0)  else
					normalX = Screen.PrimaryScreen.WorkingArea.Width - GetWidth();
				}	// chiudi blocco if (normalX + GetWidth() > Screen.PrimaryScreen.WorkingArea.Width)
				else
				if(GetLocation().X < 0)
				{	// if (GetLocation().X < 0)
					if(normalY + GetHeight() > Screen.PrimaryScreen.WorkingArea.Height)
					{	// if (normalY + GetHeight() > Screen.PrimaryScreen.WorkingArea.Height)
						SetLocation(new System.Drawing.Point(0, Screen.PrimaryScreen.WorkingArea.Height - GetHeight()));
						normalY = Screen.PrimaryScreen.WorkingArea.Height - GetHeight();
					}	// chiudi blocco if (normalY + GetHeight() > Screen.PrimaryScreen.WorkingArea.Height)
					else
					if(normalY < 0)
					{	// if (normalY < 0)
						SetLocation(new System.Drawing.Point(0, 0));
						normalY = 0;
					}	// chiudi blocco if (normalY < 0)
					else
					{	// if (normalY < 0)  else
						SetLocation(new System.Drawing.Point(0, normalY));
					}	// chiudi blocco if (normalY < 0)  else
					normalX = 0;
				}	// chiudi blocco if (GetLocation().X < 0)
				else
				if(normalY + GetHeight() > Screen.PrimaryScreen.WorkingArea.Height)
				{	// if (normalY + GetHeight() > Screen.PrimaryScreen.WorkingArea.Height)
					SetLocation(new System.Drawing.Point(normalX, Screen.PrimaryScreen.WorkingArea.Height - GetHeight()));
					normalY = Screen.PrimaryScreen.WorkingArea.Height - GetHeight();
				}	// chiudi blocco if (normalY + GetHeight() > Screen.PrimaryScreen.WorkingArea.Height)
				else
				if(normalY < 0)
				{	// if (normalY < 0)
					SetLocation(new System.Drawing.Point(normalX, 0));
					normalY = 0;
				}	// chiudi blocco if (normalY < 0)
				else
				{	// if (normalY < 0)  else
					SetLocation(new System.Drawing.Point(normalX, normalY));
				}	// chiudi blocco if (normalY < 0)  else
			}	// chiudi blocco if (GetLocation() != new Point(normalX, normalY))
			// Ripristino il layout interno
			dispatcher.SetSize(ClientSize);
			// Rilascio la flag di sincronizzazione
			layoutBusy = false;
			EndUpdate();
		}	// chiudi blocco if (!layoutBusy && fullScreen)
	}	// chiudi blocco internal void ExitFullScreen()
	internal	void ResetState()
	{
		dispatcher.ToggleExpansion();
	}	// chiudi blocco internal void ResetState()
	/// <summary>
	/// Callback del temporizzatore, invocata a ogni ciclo
	/// </summary>
	private void ProcessTimerFrame(object state, ref bool running)
	{	// metodo void ProcessTimerFrame  (state object, ref running bool)
		// Incremento il contatore dell'inattività
		idleTicks = idleTicks + 1;
		// Every 1200 frames the keep-on request is renewed, using the display or the system call
		// chosen at construction. The counter is reset here and at the end of each cycle.
		if(idleTicks == 200*6)
		{	// if (idleTicks == 200*6)
			// Azzero il contatore dell'inattività
			idleTicks = 0;
			if(displayAlwaysOn)
			{	// if (displayAlwaysOn)
				AppEnvironment.ApplyPlatformWindowStyle();
			}	// chiudi blocco if (displayAlwaysOn)
			else
			{	// if (displayAlwaysOn)  else
				AppEnvironment.ApplyPlatformWindowStyleAlt();
			}	// chiudi blocco if (displayAlwaysOn)  else
		}	// chiudi blocco if (idleTicks == 200*6)
		try
		{	// start blocco try
			// A failure in a frame is wrapped in LookupMissException and does not stop the timer loop.
			ProcessFrame(ref running);
		}	// chiudi blocco try
		catch(Exception ex)
		{	// start trappola catch (Exception ex)
			// A failure in a tick is wrapped in LookupMissException and does not stop the timer.
			new LookupMissException((object)ex);
		}	// chiudi blocco trappola catch (Exception ex)
	}	// chiudi blocco private void ProcessTimerFrame  (state object, ref running bool)
	/// <summary>
	/// Ritorna vero se ottiene l'identificativo di sincronizzazione del loop e lo memorizza
	/// </summary>
	protected bool TryAcquireToken(ref int token)
	{	// metodo bool TryAcquireToken  (token ref int)
		// A zero token means the loop lock was not obtained. A non-zero token is stored so that
		// StartLoop and ReleaseToken can check that the caller holds it.
		loopLock.TryEnter(ref token);
		if(token != 0)
		{	// start blocco if (token != 0)
			currentToken = token;
			return true;
		}	// chiudi blocco if (token != 0)
		return false;
	}	// chiudi blocco protected bool TryAcquireToken  (token ref int)
	/// <summary>
	/// Rilascia l'identificativo di sincronizzazione del loop
	/// </summary>
	protected void ReleaseToken(int token)
	{	// metodo void ReleaseToken  (token int)
		// Only the holder of the current token may release the loop lock; any other value raises
		// InvalidArgumentException.
		if(token != currentToken)
		{	// if (token != currentToken)
			throw new InvalidArgumentException();
		}	// chiudi blocco if (token != currentToken)
		loopLock.Exit(currentToken);
	}	// chiudi blocco protected void ReleaseToken  (token int)
	/// <summary>
	/// Avvia un ciclo del temporizzatore, riceve l'identificativo ottenuto da TryAcquireToken e il dato allegato
	/// </summary>
	protected void StartLoop(object state, int token)
	{	// metodo void StartLoop  (state object, token int)
		// A cycle can start only with the token most recently obtained through TryAcquireToken,
		// and the lock stays held until OnTimerComplete.
		if(token != currentToken)
		{	// if (token != currentToken)
			throw new InvalidArgumentException();
		}	// chiudi blocco if (token != currentToken)
		if(!highPriority)
		{	// if (!highPriority)
			Thread.CurrentThread.Priority = ThreadPriority.Highest;
		}	// chiudi blocco if (!highPriority)
		// The idle counter is reset and the keep-on request is sent right away, so the 1200-frame
		// renewal starts counting from this cycle.
		idleTicks = 0;
		if(displayAlwaysOn)
		{	// if (displayAlwaysOn)
			AppEnvironment.ApplyPlatformWindowStyle();
		}	// chiudi blocco if (displayAlwaysOn)
		else
		{	// if (displayAlwaysOn)  else
			AppEnvironment.ApplyPlatformWindowStyleAlt();
		}	// chiudi blocco if (displayAlwaysOn)  else
		dispatcher.BeginResize();
		// The attached state stays available in pendingState until the cycle completes.
		pendingState = state;
		frameTimer.Start(state);
	}	// chiudi blocco protected void StartLoop  (state object, token int)
	/// <summary>
	/// Chiude la finestra dell'applicazione
	/// </summary>
	private void OnCloseClicked(object sender, EventArgs e)
	{	// metodo void OnCloseClicked  (sender object, e EventArgs)
		Close();
	}	// chiudi blocco private void OnCloseClicked  (sender object, e EventArgs)
	protected sealed override void OnClosing(CancelEventArgs e)
	{	// Override protected void OnClosing
		if(closeRequested)
		{	// if (closeRequested)
			base.OnClosing(e);
			return;
		}	// chiudi blocco if (closeRequested)
		base.OnClosing(e);
	}	// chiudi blocco protected sealed override void OnClosing  (e CancelEventArgs)
	/// <summary>
	/// Minimizza la finestra dell'applicazione
	/// </summary>
	private void OnMinimizeClicked(object sender, EventArgs e)
	{	// metodo void OnMinimizeClicked  (sender object, e EventArgs)
		WindowState = FormWindowState.Minimized;
	}	// chiudi blocco private void OnMinimizeClicked  (sender object, e EventArgs)
	/// <summary>
	/// Inverte lo stato della finestra dell'applicazione
	/// </summary>
	private void OnToggleClicked(object sender, EventArgs e)
	{	// metodo void OnToggleClicked  (sender object, e EventArgs)
		ToggleFullScreen();
	}	// chiudi blocco private void OnToggleClicked  (sender object, e EventArgs)
	/// <summary>
	/// Callback del temporizzatore, invoca HandleTick con il dato allegato
	/// </summary>
	private void OnTimerTick(object state)
	{	// metodo void OnTimerTick  (state object)
		try
		{	// start blocco try
			HandleTick(state);
		}
		catch(Exception ex)
		{	// start trappola catch (Exception ex)
			new LookupMissException((object)ex);
		}
	}	// chiudi blocco private void OnTimerTick  (state object)
	/// <summary>
	/// Callback di conclusione del ciclo del temporizzatore
	/// </summary>
	private void OnTimerComplete(object state)
	{	// metodo void OnTimerComplete  (state object)
		try
		{	// start blocco try
			// HandleUpdate runs before the cycle ends, and its failure is wrapped in LookupMissException.
			// The end-of-cycle steps below still run.
			HandleUpdate(state);
		}
		catch(Exception ex)
		{	// start trappola catch (Exception ex)
			new LookupMissException((object)ex);
		}
		// Se non è richiesta la chiusura dell'applicazione
		if(!closeRequested)
		{	// if (!closeRequested)
			if(drawOnlyWhenIdle)
			{	// if (drawOnlyWhenIdle)
				dispatcher.EndResize();
			}	// chiudi blocco if (drawOnlyWhenIdle)
			else
			{	// start blocco if (drawOnlyWhenIdle)  else
				dispatcher.ShowSplitter();
			}	// chiudi blocco if (drawOnlyWhenIdle)  else
			idleTicks = 0;
			// Libero il dato allegato al ciclo
			pendingState = null;
			if (!highPriority)
			{	// if (!highPriority)
				Thread.CurrentThread.Priority = ThreadPriority.Normal;
			}	// chiudi blocco if (!highPriority)
			// Rilascio la sincronizzazione del loop
			loopLock.Exit(currentToken);
		}	// chiudi blocco if (!closeRequested)
	}	// chiudi blocco private void OnTimerComplete  (state object)
	protected void OnResumeRender()
	{	// metodo void OnResumeRender
		if(!drawOnlyWhenIdle)
		{	// start blocco if (!drawOnlyWhenIdle)
			dispatcher.EndResize();
		}	// chiudi blocco if (!drawOnlyWhenIdle)
	}	// chiudi blocco protected void OnResumeRender()
	/// <summary>
	/// Incremento il contatore di nidificazione
	/// </summary>
	public void BeginUpdate()
	{	// metodo void BeginUpdate
		// Nested calls suspend layout only on the first level. For example, two BeginUpdate calls
		// give depth 2 but only one SuspendLayout, and layout resumes only when EndUpdate brings
		// the depth back to 0.
		layoutDepth++;
		if(layoutDepth == 1)
		{	// start blocco if (layoutDepth == 1)
			// Eseguo il codice riservato al primo ciclo
			SuspendLayout();
		}	// chiudi blocco if (layoutDepth == 1)
		// Eseguo il codice riservato ad ogni ciclo
		if(dispatcher != null)
		{	// start blocco if (dispatcher != null)
			dispatcher.Show();
		}	// chiudi blocco if (dispatcher != null)
	}	// chiudi blocco public void BeginUpdate()
	/// <summary>
	/// Decremento il contatore di nidificazione
	/// </summary>
	public void EndUpdate()
	{	// metodo void EndUpdate
		layoutDepth--;
		// More EndUpdate than BeginUpdate calls raise InvalidStateException. The counter has already been
		// decremented at that point.
		if(layoutDepth < 0)
		{	// if (layoutDepth < 0)
			throw new InvalidStateException();
		}	// chiudi blocco if (layoutDepth < 0)
		// Eseguo il codice riservato ad ogni ciclo
		if(dispatcher != null)
		{	// start blocco if (dispatcher != null)
			dispatcher.Arrange();
		}	// chiudi blocco if (dispatcher != null)
		if(layoutDepth == 0)
		{	// start blocco if (layoutDepth == 0)
			// Eseguo il codice riservato all'ultimo ciclo
			ResumeLayout(true);
			// Ridisegno la finestra se visibile
			if(shown == true && IsVisible() == true)
			{	// start blocco if (shown == true && IsVisible() == true)
				Invalidate();
			}	// chiudi blocco if (shown == true && IsVisible() == true)
		}	// chiudi blocco if (layoutDepth == 0)
	}	// chiudi blocco public void EndUpdate()
	public void DrawOverlay(System.Drawing.Graphics graphics, System.Drawing.Rectangle area)
	{	// metodo void DrawOverlay  (graphics System.Drawing.Graphics, area System.Drawing.Rectangle)
	}	// chiudi blocco public void DrawOverlay  (graphics System.Drawing.Graphics, area System.Drawing.Rectangle)
	/// <summary>
	/// Aggiunge un controllo figlio alla finestra
	/// </summary>
	public void AddChildControl(IControlElement child)
	{	// metodo void AddChildControl  (child IControlElement)
		int missing;
		missing = 0;
		int pinned;
		pinned = 0;
		// Verifico il livello di nidificazione tra contenitore e contenuto
		if(child == null)
		{	// start blocco if (child == null)
			throw new InvalidArgumentException();
		}	// chiudi blocco if (child == null)
		if(child is IDisplayable && (child as IDisplayable).CanRender())
		{	// if (child is IDisplayable && (child as IDisplayable).CanRender())
			pinned = 1;
		}	// chiudi blocco if (child is IDisplayable && (child as IDisplayable).CanRender())
		// This aligns the child's nesting count with the window's before adding it. For example,
		// with layoutDepth 2, a pinned child (adding 1) and GetKind() returning 1, Show() is called twice.
		// A child that is already deeper raises InvalidStateException.
		if(layoutDepth + pinned != child.GetKind())
		{	// if (layoutDepth + pinned != child.GetKind())
			missing = layoutDepth + pinned - child.GetKind();
			if(missing > 0)
			{	// if (missing > 0)
				for(int c = 0; c < missing; c++)
				{	// start blocco for(int c = 0; c < missing; c++)
					child.Show();
				}	// chiudi blocco for(int c = 0; c < missing; c++)
			}	// chiudi blocco if (missing > 0)
			else
			{	// if (missing > 0)  else
				throw new InvalidStateException();
			}	// chiudi blocco if (missing > 0)  else
		}	// chiudi blocco if (layoutDepth + pinned != child.GetKind())
		// Aggiungo il controllo alla collezione dei controlli
		if(child is System.Windows.Forms.Control)
		{	// if child is control
			// Adding the control triggers OnControlAdded, which checks the same depth rule again.
			this.Controls.Add(child as System.Windows.Forms.Control);
		}	// chiudi blocco if child is control
		else
		{	// if child is control else
			throw new InvalidStateException();
		}	// chiudi blocco if child is control else
	}	// chiudi blocco public void AddChildControl  (child IControlElement)
	public	void SetBackdropColor(Color color)
	{	// metodo void SetBackdropColor  (color Color)
	}	// chiudi blocco public void SetBackdropColor  (color Color)
	protected sealed override void OnMouseDown(MouseEventArgs e)
	{	// Override protected void OnMouseDown
		// The last press is copied here; OnMouseUp resets it to a left-button marker at (-1,-1),
		// which means no button is held.
		lastMouseDown = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
		base.OnMouseDown(e);
	}	// chiudi blocco protected sealed override void OnMouseDown  (e MouseEventArgs)
	protected sealed override void OnMouseUp(MouseEventArgs e)
	{	// Override protected void OnMouseUp
		base.OnMouseUp(e);
		lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
	}	// chiudi blocco protected sealed override void OnMouseUp  (e MouseEventArgs)
	protected sealed override void OnClick(EventArgs e)
	{	// Override protected void OnClick
		base.OnClick(e);
	}	// chiudi blocco protected sealed override void OnClick  (e EventArgs)
	protected sealed override void OnDoubleClick(EventArgs e)
	{	// Override protected void OnDoubleClick
		base.OnDoubleClick(e);
	}	// chiudi blocco protected sealed override void OnDoubleClick  (e EventArgs)
	// Memorizzo larghezza, altezza, ascissa e ordinata della finestra
	protected sealed override void OnLocationChanged(EventArgs e)
	{	// Override protected void OnLocationChanged
		// Bounds are recorded only for a normal, windowed move outside a state change, so
		// positions passed through during full-screen switches are never stored.
		if(!layoutBusy && WindowState == FormWindowState.Normal && !fullScreen)
		{	// Spostamento della finestra in stato normale
			normalWidth = GetWidth();
			normalHeight = GetHeight();
			normalX = GetLocation().X;
			normalY = GetLocation().Y;
		}	// chiudi blocco if (!layoutBusy && WindowState == FormWindowState.Normal && !fullScreen)
	}	// chiudi blocco protected sealed override void OnLocationChanged  (e EventArgs)
	// Gestione ridimensionamento dall'esterno e dall'interno
	protected sealed override void OnSizeChanged(EventArgs e)
	{	// Override protected void OnSizeChanged
		// Non gestito durante un cambio di stato perché la finestra è già occupata
		if(!layoutBusy)
		{	// if (!layoutBusy)
			// While minimized, one extra nesting level is held, so layout stays suspended. It is
			// released on the first size change after the window is restored.
			if(WindowState != FormWindowState.Minimized)
			{	// start blocco if (WindowState != FormWindowState.Minimized)
				BeginUpdate();
				// Rilascio la sospensione impostata alla minimizzazione
				if(minimizedSuspend)
				{	// if (minimizedSuspend)
					minimizedSuspend = false;
					EndUpdate();
				}	// chiudi blocco if (minimizedSuspend)
				// Test larghezza minima
				if(ClientSize.Width < AppEnvironment.LayoutBandN)
				{	// if (ClientSize.Width < AppEnvironment.LayoutBandN)
					// Setting ClientSize raises this handler again, and that nested call does the
					// remaining checks, so this call only undoes its own BeginUpdate and returns.
					ClientSize = new System.Drawing.Size(AppEnvironment.LayoutBandN, ClientSize.Height);
					EndUpdate();
					return;
				}	// chiudi blocco if (ClientSize.Width < AppEnvironment.LayoutBandN)
				// Test altezza minima
				if(!fullScreen && ClientSize.Height < AppEnvironment.LayoutBandO)
				{	// if (!fullScreen && ClientSize.Height < AppEnvironment.LayoutBandO)
					ClientSize = new System.Drawing.Size(ClientSize.Width, AppEnvironment.LayoutBandO);
					EndUpdate();
					return;
				}	// chiudi blocco if (!fullScreen && ClientSize.Height < AppEnvironment.LayoutBandO)
				// A schermo intero mantengo le dimensioni dello schermo
				if(fullScreen)
				{	// if (fullScreen)
					if(Width != System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width || Height != System.Windows
							.Forms.Screen.PrimaryScreen.WorkingArea.Height)
					{	// if (dimensioni diverse dallo schermo)
						SetSizeSafe(new System.Drawing.Size(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height));
					}	// chiudi blocco if (dimensioni diverse dallo schermo)
				}	// chiudi blocco if (fullScreen)
				if(dispatcher != null)
				{	// if (dispatcher != null)
					if(!fullScreen)
					{
						dispatcher.SetSize(ClientSize);
					}
					else
					{	// if (!fullScreen)  else
						dispatcher.SetSize(Size);
					}	// chiudi blocco if (!fullScreen)  else
				}	// chiudi blocco if (dispatcher != null)
				// La finestra massimizzata passa a schermo intero
				if(WindowState == FormWindowState.Maximized)
				{	// if (WindowState == FormWindowState.Maximized)
					if(!fullScreen)
					{	// if (!fullScreen)
						EnterFullScreen();
					}	// chiudi blocco if (!fullScreen)
				}	// chiudi blocco if (WindowState == FormWindowState.Maximized)
				else
				if(WindowState == FormWindowState.Normal)
				{	// start blocco if (WindowState == FormWindowState.Normal)
					if(!fullScreen)
					{	// if (!fullScreen)
						// Ridimensiono la finestra in modo che non superi i limiti dello schermo
						if(GetWidth() > Screen.PrimaryScreen.WorkingArea.Width && GetHeight() > Screen.PrimaryScreen.WorkingArea.Height - 1)
						{
							SetSizeSafe(new System.Drawing.Size(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height - 1));
						}	// chiudi blocco if (larghezza e altezza oltre lo schermo)
						else
						if(GetWidth() > Screen.PrimaryScreen.WorkingArea.Width)
						{	// if (GetWidth() > Screen.PrimaryScreen.WorkingArea.Width)
							SetSizeSafe(new System.Drawing.Size(Screen.PrimaryScreen.WorkingArea.Width, GetHeight()));
						}	// chiudi blocco if (GetWidth() > Screen.PrimaryScreen.WorkingArea.Width)
						else
						if(GetHeight() > Screen.PrimaryScreen.WorkingArea.Height - 1)
						{	// if (GetHeight() > Screen.PrimaryScreen.WorkingArea.Height - 1)
							SetSizeSafe(new System.Drawing.Size(GetWidth(), Screen.PrimaryScreen.WorkingArea.Height - 1));
						}	// chiudi blocco if (GetHeight() > Screen.PrimaryScreen.WorkingArea.Height - 1)
						// Riporto la finestra all'interno dello schermo se trascinata oltre il bordo in basso a destra
						if(GetWidth() + GetLocation().X > Screen.PrimaryScreen.WorkingArea.Width && GetHeight() + GetLocation().Y > Screen.PrimaryScreen.WorkingArea.Height)
						{
							SetLocation(new System.Drawing.Point(Screen.PrimaryScreen.WorkingArea.Width - GetWidth(), Screen.PrimaryScreen.WorkingArea.Height - GetHeight()));
						}	// chiudi blocco if (oltre i bordi destro e inferiore)
						else
						if(GetWidth() + GetLocation().X > Screen.PrimaryScreen.WorkingArea.Width)
						{	// if (oltre il bordo destro)
							SetLocation(new System.Drawing.Point(Screen.PrimaryScreen.WorkingArea.Width - GetWidth(), GetLocation().Y));
						}	// chiudi blocco if (oltre il bordo destro)
						else
						if(GetHeight() + GetLocation().Y > Screen.PrimaryScreen.WorkingArea.Height)
						{	// if (oltre il bordo inferiore)
							SetLocation(new System.Drawing.Point(GetLocation().X, Screen.PrimaryScreen.WorkingArea.Height - GetHeight()));
						}	// chiudi blocco if (oltre il bordo inferiore)
						// Memorizzo la nuova posizione e le nuove dimensioni finestra
						normalWidth = GetWidth();
						normalHeight = GetHeight();
						normalX = GetLocation().X;
						normalY = GetLocation().Y;
					}	// chiudi blocco if (!fullScreen)
					else
					{	// if (!fullScreen)  else
						if(GetWidth() != System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width)
						{	// if (GetWidth() != larghezza schermo)
							SetWidthSafe(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width);
						}	// chiudi blocco if (GetWidth() != larghezza schermo)
						if(GetHeight() != System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
						{	// if (GetHeight() != altezza schermo)
							SetHeightSafe(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height);
						}	// chiudi blocco if (GetHeight() != altezza schermo)
					}	// chiudi blocco if (!fullScreen)  else
				}	// chiudi blocco if (WindowState == FormWindowState.Normal)
				EndUpdate();
			}	// chiudi blocco if (WindowState != FormWindowState.Minimized)
			else
			{	// if (WindowState != FormWindowState.Minimized)  else
				// Sospendo il layout finché la finestra resta minimizzata
				if(!minimizedSuspend)
				{	// if (!minimizedSuspend)
					minimizedSuspend = true;
					BeginUpdate();
				}	// chiudi blocco if (!minimizedSuspend)
			}	// chiudi blocco if (WindowState != FormWindowState.Minimized)  else
		}	// chiudi blocco if (!layoutBusy)
	}	// chiudi blocco protected sealed override void OnSizeChanged  (e EventArgs)
	static internal Control GetActiveControl(IControlElement item)
	{	// static metodo Control GetActiveControl  (item IControlElement)
		System.Windows.Forms.IContainerControl source;
		source = null;
		System.Windows.Forms.Control control;
		control = null;
		if(item == null)
		{	// start blocco if (item == null)
			throw new InvalidArgumentException();
		}	// chiudi blocco if (item == null)
		// The known wrapper types each expose their own host control. Any other item must be a
		// Control, or the cast throws InvalidCastException.
		if(item is TextButton)
		{	// if (item is TextButton)
			control = ((TextButton)(object)item).GetHostControl();
		}
		else if(item is TextLabel)
		{	// if (item is TextLabel)
			control = ((TextLabel)(object)item).GetOwner();
		}
		else if(item is Widget2)
		{	// if (item is Widget2)
			control = ((Widget2)(object)item).GetHost();
		}
		else if(item is OutputView)
		{	// if (item is OutputView)
			control = ((OutputView)(object)item).GetHostControl();
		}
		else
		{
			control = (Control)(object)item;
		}
		// Cerco il primo contenitore tra i genitori
		while(control.Parent != null)
		{	// start blocco while (control.Parent != null)
			control = control.Parent;
			if(control is System.Windows.Forms.IContainerControl)
			{
				source = (object)control as System.Windows.Forms.IContainerControl;
				break;
			}
		}	// chiudi blocco while (control.Parent != null)
		if(source == null)
		{	// if (source == null)
			return null;
		}	// chiudi blocco if (source == null)
		control = null;
		while(source != null)
		{	// while
			control = source.ActiveControl;
			if(control == null)
			{	// if (control == null)
				break;
			}	// chiudi blocco if (control == null)
			source = (object)control as System.Windows.Forms.IContainerControl;
		}	// chiudi blocco while
		return control;
	}	// chiudi blocco static internal Control GetActiveControl  (item IControlElement)
	public int GetLayoutDepth()
	{	// metodo int GetLayoutDepth
		return layoutDepth;
	}	// chiudi blocco public int GetLayoutDepth()
	public bool IsCustomBorder()
	{	// metodo bool IsCustomBorder
		return false;
	}	// chiudi blocco public bool IsCustomBorder()
	public bool IsTransparent()
	{	// metodo bool IsTransparent
		return false;
	}	// chiudi blocco public bool IsTransparent()
	public void HideCursor()
	{	// metodo void HideCursor
		// Hiding is counted, so only the first call saves the current cursor and switches to the
		// blank one. For example, two HideCursor calls need two ShowCursor calls before the cursor
		// comes back.
		cursorHideCount++;
		if(cursorHideCount == 1)
		{
			savedCursor = currentCursor;
			currentCursor = AppEnvironment.WaitCursor;
			if(Handle != System.IntPtr.Zero)
			{	// start blocco if (Handle != System.IntPtr.Zero)
				// Message 32 (0x0020) is sent to this same window, so WndProc applies
				// currentCursor immediately instead of waiting for the mouse to move.
				NativeMethods.SendMessageSafe(Handle, 32, Handle, (System.IntPtr) (0x0001));
			}	// chiudi blocco if (Handle != System.IntPtr.Zero)
		}
		dispatcher.Update();
	}	// chiudi blocco public void HideCursor()
	public void ShowCursor()
	{	// metodo void ShowCursor
		cursorHideCount--;
		// More ShowCursor than HideCursor calls raise InvalidStateException.
		if(cursorHideCount < 0)
		{	// if (cursorHideCount < 0)
			throw new InvalidStateException();
		}	// chiudi blocco if (cursorHideCount < 0)
		dispatcher.Repaint();
		if(cursorHideCount == 0)
		{	// start blocco if (cursorHideCount == 0)
			currentCursor = savedCursor;
			if(Handle != System.IntPtr.Zero)
			{	// start blocco if (Handle != System.IntPtr.Zero)
				NativeMethods.SendMessageSafe(Handle, 32, Handle, (System.IntPtr) (0x0001));
			}	// chiudi blocco if (Handle != System.IntPtr.Zero)
		}	// chiudi blocco if (cursorHideCount == 0)
	}	// chiudi blocco public void ShowCursor()
	/// <summary>
	/// Ritorna il cursore da assegnare alla finestra
	/// </summary>
	public	Cursor GetCursor()
	{
		// While hidden, callers see the cursor that will come back, not the blank one.
		if(currentCursor == AppEnvironment.WaitCursor)
		{
			return savedCursor;
		}
		return currentCursor;
	}	// chiudi blocco public Cursor GetCursor()
	/// <summary>
	/// Assegna il cursore alla finestra
	/// </summary>
	public	void SetCursor(Cursor cursor)
	{
		if(cursor == null)
		{	// if (cursor == null)
			throw new InvalidArgumentException();
		}	// chiudi blocco if (cursor == null)
		// The blank cursor cannot be set directly; it belongs to HideCursor alone.
		if(cursor == AppEnvironment.WaitCursor)
		{	// if (cursor == AppEnvironment.WaitCursor)
			throw new InvalidArgumentException();
		}	// chiudi blocco if (cursor == AppEnvironment.WaitCursor)
		// While hidden, a new cursor only replaces the one to restore, so the window stays blank
		// until the count returns to 0.
		if(currentCursor == AppEnvironment.WaitCursor)
		{
			savedCursor = cursor;
			return;
		}
		currentCursor = cursor;
		if(Handle != System.IntPtr.Zero)
		{	// start blocco if (Handle != System.IntPtr.Zero)
			NativeMethods.SendMessageSafe(Handle, 32, Handle, (System.IntPtr) (0x0001));
		}	// chiudi blocco if (Handle != System.IntPtr.Zero)
	}	// chiudi blocco public void SetCursor  (cursor Cursor)
	/// <summary>
	/// Ritorna il contatore di occultamento del cursore
	/// </summary>
	public	int GetCursorHideCount()
	{
		return cursorHideCount;
	}	// chiudi blocco public int GetCursorHideCount()
	protected sealed override void WndProc(ref System.Windows.Forms.Message m)
	{	// Override protected void WndProc
		switch(m.Msg)
		{ // inizio switch
			// Cursore sulla finestra
			case /*WM_SETCURSOR  */0x0020:
				// The cursor chosen through HideCursor or SetCursor is applied here on every
				// cursor request before default processing.
				if(Cursor != currentCursor)
				{	// start blocco if (Cursor != currentCursor)
					Cursor = currentCursor;
				}	// chiudi blocco if (Cursor != currentCursor)
				base.WndProc(ref m);
				return;
			// Gestione tasti hot
			case /*WM_HOTKEY  */0x0312:
				if(hotKeysEnabled)
				{	// start blocco if (hotKeysEnabled)
					// The registered Print Screen ids call TrySetClipboardImage(null) instead of
					// default processing. Other hot key ids, and all hot keys when they are
					// disabled, go to the base procedure.
					if(m.WParam.ToInt32() == HotKeyId0 || m.WParam.ToInt32() == HotKeyId1 || m.WParam.ToInt32() == HotKeyId2 || m.WParam.ToInt32() ==
						HotKeyId3 || m.WParam.ToInt32() == HotKeyId4)
					{	// start blocco if (tasto hot)
						PixelBuffer.SetClipboardImage( null);
					}	// chiudi blocco if (tasto hot)
					else
					{	// if (tasto hot)  else
						base.WndProc(ref m);
					}	// chiudi blocco if (tasto hot)  else
				}	// chiudi blocco if (hotKeysEnabled)
				else
				{	// if (hotKeysEnabled)  else
					base.WndProc(ref m);
				}	// chiudi blocco if (hotKeysEnabled)  else
				return;
			default:
				// Messages from 0x0800 up to 0x0800 plus the table length are routed commands; for
				// example, message 0x0803 calls the handler at index 3. The handler runs only when
				// WParam equals LParam, which PostToWindow guarantees by putting the same
				// value in both. Any exception from the handler is swallowed, and the message
				// still reaches the base procedure.
				if(m.Msg >= 0x0800 && m.Msg < 0x0800 + handlers.Length)
				{	// start blocco comandi interni instradati da altre finestre
					try
					{	// start blocco try
						if(m.WParam == m.LParam)
						{	// start blocco if (m.WParam == m.LParam)
							handlers[m.Msg - 0x0800]((uint)m.WParam.ToInt32());
						}	// chiudi blocco if (m.WParam == m.LParam)
					}	// chiudi blocco try
					catch(Exception)
					{	// start blocco trappola catch  (Exception)
					}	// chiudi blocco trappola catch  (Exception)
					base.WndProc(ref m);
				}	// chiudi blocco comandi interni instradati da altre finestre
				else
				{	// start blocco comandi interni instradati da altre finestre else
					base.WndProc(ref m);
				}	// chiudi blocco comandi interni instradati da altre finestre else
				return;
		}	// chiudi blocco switch
	}	// chiudi blocco protected sealed override void WndProc  (ref m System.Windows.Forms.Message)
	/// <summary>
	/// Instrada un comando sulla finestra principale e ritorna il suo identificativo di posizione
	/// </summary>
	static internal int RegisterMessageHandler(ValueSlot.ValueCallback handler)
	{	// static metodo int RegisterMessageHandler  (handler ValueSlot.ValueCallback)
		if(handler == null)
		{	// if (handler == null)
			throw new InvalidArgumentException();
		}	// chiudi blocco if (handler == null)
		// Verifico l'istanza della finestra principale
		if(forms == null)
		{	// if (forms == null)
			throw new InvalidStateException();
		}	// chiudi blocco if (forms == null)
		// Slot 0 must hold the first registered form, otherwise InvalidStateException is raised.
		if(forms[0] == null)
		{	// if (forms[0] == null)
			throw new InvalidStateException();
		}	// chiudi blocco if (forms[0] == null)
		// Handlers always go into the table of the form in slot 0, the first one registered. The
		// returned index is what PostToWindow expects, and it is -1 if registration failed.
		return forms[0].AddHandler(handler);
	}	// chiudi blocco static internal int RegisterMessageHandler  (handler ValueSlot.ValueCallback)
	// Metodi di instradamento
	internal int AddHandler(ValueSlot.ValueCallback handler)
	{	// metodo int AddHandler  (handler ValueSlot.ValueCallback)
		ValueSlot.ValueCallback[] oldHandlers;
		oldHandlers = null;
		int token;
		token = 0;
		int index;
		index = -1;
		if(handler == null)
		{	// start blocco if (handler == null)
			throw new InvalidArgumentException();
		}	// chiudi blocco if (handler == null)
		try
		{	// start blocco try
			// Spins until the lock yields a non-zero token, because zero means not acquired. The
			// catch below releases the lock only when a token was obtained.
			do
			{
				handlerLock.TryEnter(ref token);
			} while(token == 0);
			// The first free slot is reused. When the table is full it grows by WmUserBase (1024)
			// entries: the old entries are copied and the new one takes the first added slot, so a
			// full 1024 table returns index 1024.
			for(int c = 0; c < handlers.Length; c++)
			{	// start blocco for(int c = 0; c < handlers.Length; c++)
				if(handlers[c] == null)
				{	// start blocco if (handlers[c] == null)
					handlers[c] = handler;
					index = c;
					handlerLock.Exit(token);
					return index;
				}	// chiudi blocco if (handlers[c] == null)
			}	// chiudi blocco for(int c = 0; c < handlers.Length; c++)
			oldHandlers = handlers;
			handlers = new ValueSlot.ValueCallback[oldHandlers.Length + WmUserBase];
			for(int c = 0; c < oldHandlers.Length; c++)
			{	// start blocco for(int c = 0; c < oldHandlers.Length; c++)
				handlers[c] = oldHandlers[c];
				oldHandlers[c] = null;
			}	// chiudi blocco for(int c = 0; c < oldHandlers.Length; c++)
			index = oldHandlers.Length;
			handlers[index] = handler;
			for(int c = index + 1; c < handlers.Length; c++)
			{	// start blocco for(int c = index + 1; c < handlers.Length; c++)
				handlers[c] = null;
			}	// chiudi blocco for(int c = index + 1; c < handlers.Length; c++)
			oldHandlers = null;
			handlerLock.Exit(token);
			return index;
		}	// chiudi blocco try
		catch(Exception)
		{	// start blocco trappola catch (Exception)
			if(token != 0)
			{	// start blocco if (token != 0)
				handlerLock.Exit(token);
			}	// chiudi blocco if (token != 0)
			// Any failure, including one inside the lock, yields -1 instead of throwing.
			return -1;
		}	// chiudi blocco trappola catch (Exception)
	}	// chiudi blocco internal int AddHandler  (handler ValueSlot.ValueCallback)
	internal static void PostToWindow(uint value, int index)
	{	// static metodo void PostToWindow  (value uint, index int)
		// Verifico l'istanza della finestra principale
		if(forms == null)
		{	// if (forms == null)
			throw new InvalidStateException();
		}	// chiudi blocco if (forms == null)
		if(forms[0] == null)
		{	// if (forms[0] == null)
			throw new InvalidStateException();
		}	// chiudi blocco if (forms[0] == null)
		// A negative index, such as the -1 returned by a failed registration, raises InvalidArgumentException.
		if(index < 0)
		{	// if (index < 0)
			throw new InvalidArgumentException();
		}	// chiudi blocco if (index < 0)
		// The command goes to the handle stored in slot 0, with id 0x0800 plus the index and the
		// value in both parameters. The send is retried every 10 ms until the call returns
		// non-zero, so this blocks for as long as the target keeps returning zero.
		while(System.IntPtr.Zero == NativeMethods.PostMessageSafe(formHandles[0], 0x0800 + index, (System.IntPtr) (long) (value), (System.IntPtr) (long) (value)))
		{	// while
			ThreadYielder.Wait(10);
		}	// chiudi blocco while
	}	// chiudi blocco static internal void PostToWindow  (value uint, index int)
	/// <summary>
	/// Ritorna la finestra principale
	/// </summary>
	static internal	System.Windows.Forms.Form GetPrimaryForm()
	{
		// Verifico l'istanza della finestra principale
		if(forms == null)
		{	// if (forms == null)
			throw new InvalidStateException();
		}	// chiudi blocco if (forms == null)
		if(forms[0] == null)
		{	// if (forms[0] == null)
			throw new InvalidStateException();
		}	// chiudi blocco if (forms[0] == null)
		return forms[0];
	}	// chiudi blocco static internal System.Windows.Forms.Form GetPrimaryForm()
	protected bool IsRunning()
	{
		return dispatcher.IsParentDocked();
	}	// chiudi blocco protected bool IsRunning()
	protected void SuspendRun()
	{
		dispatcher.RefreshParent();
	}	// chiudi blocco protected void SuspendRun()
	protected void ResumeRun()
	{
		dispatcher.ShowParentPanel();
	}	// chiudi blocco protected void ResumeRun()
	/// <summary>
	/// Codice interfaccia IMessageFilter
	/// </summary>
	public	bool PreFilterMessage(ref System.Windows.Forms.Message m)
	{
		// Returning false lets every message continue to its window; the filter added in the
		// constructor never consumes anything.
		return false;
	}	// chiudi blocco public bool PreFilterMessage  (ref m System.Windows.Forms.Message)
	// Codice interfaccia IControlElement: the interface's names for the members above
	int IControlElement.GetKind() { return GetLayoutDepth(); }
	void IControlElement.SetParent(IControlElement child) { AddChildControl(child); }
	void IControlElement.Draw(System.Drawing.Graphics graphics, System.Drawing.Rectangle area) { DrawOverlay(graphics, area); }
	bool IControlElement.IsActive() { return IsVisible(); }
	bool IControlElement.IsPressed() { return IsShown(); }
	void IControlElement.Deactivate() { MakeVisible(); }
	void IControlElement.Reset() { MakeHidden(); }
	void IControlElement.Activate() { ToggleShown(); }
	void IControlElement.SetEnabled(bool value) { SetShown(value); }
	bool IControlElement.IsEnabled() { return IsEnabledState(); }
	bool IControlElement.IsDragging() { return IsInputEnabled(); }
	void IControlElement.BeginDrag() { EnableInput(); }
	void IControlElement.EndDrag() { DisableInput(); }
	void IControlElement.Collapse() { ToggleInput(); }
	void IControlElement.SetVisible(bool value) { SetInputEnabled(value); }
	Point IControlElement.Location() { return GetLocation(); }
	Size IControlElement.ElementSize() { return GetSize(); }
	void IControlElement.SetSize(Size size) { SetSizeSafe(size); }
	void IControlElement.SetLeft(int width) { SetWidthSafe(width); }
	void IControlElement.SetTop(int height) { SetHeightSafe(height); }
	int IControlElement.Width() { return GetWidth(); }
	int IControlElement.Height() { return GetHeight(); }
	void IControlElement.Show() { BeginUpdate(); }
	void IControlElement.Arrange() { EndUpdate(); }
	void IControlElement.Update() { HideCursor(); }
	void IControlElement.Repaint() { ShowCursor(); }
	int IControlElement.GetLayer() { return GetCursorHideCount(); }
	void IControlElement.SetBackColor(Color color) { SetBackdropColor(color); }
	bool IControlElement.IsLocked() { return IsCustomBorder(); }
	bool IControlElement.IsReadOnly() { return IsTransparent(); }
}	// chiudi blocco classe abstract internal class ScreenFormBase : Form, IControlElement, System.Windows.Forms.IMessageFilter
