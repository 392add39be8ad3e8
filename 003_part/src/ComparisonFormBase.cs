using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The main window of a photo-effect program. Slots 0-4 hold the photo (slot 4 is the source the
/// effect is made from), slots 5-10 the images the derived form builds from it, one settings bubble
/// and one output bubble per built slot. A run builds slots from the first one missing up to a
/// target: widgets are read on the UI thread (CreateOutput), the images are built on the pool
/// (ProcessPipeline), the outputs are shown back on the UI thread (ReleaseRequest).
/// </summary>
internal abstract class ComparisonFormBase : ScreenFormBase
{
	/// <summary>
	/// One run. OpenFromFile, OpenFromClipboard and SaveToFile mark the runs that leave the derived
	/// widgets alone: OpenFromFile opens the photo from a file, OpenFromClipboard takes it from the
	/// clipboard, SaveToFile saves slot LastSlot to a file. The others build slots FirstSlot to
	/// LastSlot.
	/// </summary>
	internal class ProcessingRequest
	{
		// State made by CreateOutput when the request was created
		internal object Options;
		internal bool OpenFromFile;
		internal bool OpenFromClipboard;
		internal bool SaveToFile;
		// Set by the pool when the run succeeded
		internal bool Succeeded;
		// First slot the run builds
		internal int FirstSlot;
		// Last slot the run builds, or the slot to save
		internal int LastSlot;
		// File to open or to save to
		internal string Path = string.Empty;
		// Picture taken from the clipboard
		internal Bitmap Picture;
	}

	// Count of the slots, 0 photo to 10 last built image
	private const int SlotCount = 11;

	// First slot built by the derived form
	private const int FirstBuiltSlot = 5;

	// Slot of the source the derived form builds from
	private const int SourceSlot = 4;

	/// <summary>
	/// Full-size image of every slot. Slots 0-4 share the photo, slot 8 may share slot 7's image and
	/// slot 9 slot 8's, so an image is disposed only when no other slot holds it.
	/// </summary>
	protected PixelBuffer[] SlotImages = new PixelBuffer[SlotCount];

	// Each slot's image fitted to its output view
	private PixelBuffer[] slotViews = new PixelBuffer[SlotCount];

	// Each slot's image fitted to the preview size
	private PixelBuffer[] slotPreviews = new PixelBuffer[SlotCount];

	// What each output view shows, to redraw only the views whose image changed
	private PixelBuffer[] shownViews = new PixelBuffer[SlotCount];

	/// <summary>
	/// Settings bubble of each built slot; entry 5 + k is the k-th panel of CreateCustomPanels.
	/// </summary>
	protected CollapsiblePanel[] SlotContainers = new CollapsiblePanel[SlotCount];

	// Output bubble of each built slot
	private CollapsiblePanel[] outputContainers = new CollapsiblePanel[SlotCount];

	// Output view of each slot; entry 4 is the photo's view in the source bubble
	private OutputView[] outputViews = new OutputView[SlotCount];

	// Settings panels as CreateCustomPanels returned them
	private InfoPanel[] customPanels;

	// Output panels, one per caption of BeginTransition
	private InfoPanel[] outputPanels;

	// Input slot of each output, as StopRendering returned them
	private int[] outputSources;

	/// <summary>
	/// The run in progress, or null.
	/// </summary>
	protected ProcessingRequest CurrentRequest;

	/// <summary>
	/// Raised around widget resets; RefreshFrom does nothing while it is above 0.
	/// </summary>
	protected int SuspendDepth;

	/// <summary>
	/// Lowest slot discarded since the last successful run, or -1.
	/// </summary>
	protected int FirstDirtySlot = -1;

	/// <summary>
	/// Set when the widgets follow their sliders while these are dragged.
	/// </summary>
	protected bool ColumnScrollEnabled = true;

	// Last slot the pool finished in the current run
	private int completedSlot = -1;

	// Lowest slot RefreshFrom was asked for while a run was in progress, or -1
	private int pendingRefresh = -1;

	// Highest slot ProcessSlot was asked for while a run was in progress, or -1
	private int pendingSlot = -1;

	abstract protected InfoPanel[] CreateCustomPanels();

	abstract protected InfoPanel[] CloseForm();

	abstract protected string[] BeginTransition();

	abstract protected int[] StopRendering();

	abstract protected string[] EndTransition();

	abstract protected object CreateOutput(int width, int height, bool flag, int toSlot, bool preview, bool fromClipboard, bool fromFile, bool refresh, bool save);

	abstract protected bool ProcessPipeline(object options, PixelBuffer[] images, int target, int firstRebuilt, PixelBuffer[] views, PixelBuffer[] previews, int viewWidth, int viewHeight, int previewWidth, int previewHeight, int areaLeft, int areaTop, int areaRight, int areaBottom, bool flag, int originX, int originY);

	abstract protected void ReleaseRequest(ComparisonFormBase.ProcessingRequest request);

	abstract protected void OnRefreshed(int slot);

	abstract protected bool SaveImage(PixelBuffer image, bool closingForm);

	/// <summary>
	/// The seven flags go to ScreenFormBase; the debug overlay stays off.
	/// </summary>
	protected ComparisonFormBase(bool presentation, bool drawOnlyWhenIdle, bool displayAlwaysOn, bool hotKeys, bool highPriority, bool timerOption, bool dispatcherOption)
		: base(presentation, drawOnlyWhenIdle, displayAlwaysOn, hotKeys, highPriority, timerOption, dispatcherOption, false)
	{
		// ScreenFormBase has wrapped every panel in its bubble by now, so the bubbles are the
		// panels' parents.
		for (int k = 0; k < customPanels.Length && FirstBuiltSlot + k < SlotCount; k++)
		{
			SlotContainers[FirstBuiltSlot + k] = (CollapsiblePanel)customPanels[k].Parent;
		}
		for (int k = 0; k < outputPanels.Length; k++)
		{
			outputContainers[FirstBuiltSlot + k] = (CollapsiblePanel)outputPanels[k].Parent;
		}
	}

	/// <summary>
	/// Settings column: the source bubble, the derived form's settings panels, then its extra
	/// panels. Runs inside ScreenFormBase's constructor, before this class's constructor body.
	/// </summary>
	protected sealed override InfoPanel[] GetRenderLayers()
	{
		InfoPanel[] extraPanels = null;
		InfoPanel[] panels = null;
		InfoPanel sourcePanel = null;
		TextButton.SimpleClickHandler[] handlers = new TextButton.SimpleClickHandler[2];
		int j = 0;

		// The open button picks a file, the browse button takes the picture on the clipboard.
		handlers[0] = new TextButton.SimpleClickHandler(this.OpenFromFile);
		handlers[1] = new TextButton.SimpleClickHandler(this.OpenFromClipboard);
		sourcePanel = new InfoPanel("Source - image to be sketched", 65568u, handlers, true, false, false, 1, true, true, false, false, (CollapsiblePanel.ActivatedHandler)null, (CollapsiblePanel.DeactivatedHandler)null, true, true);
		outputViews[SourceSlot] = OutputView.Create(sourcePanel, 0xFF000000u, 0xFF000000u, new Point(0, 0), new Size(AppEnvironment.LayoutMarginF, AppEnvironment.LayoutMarginG), (OutputView.PlainClickHandler)null, (OutputView.ResizeHandler)null, true, true);
		sourcePanel.SetTop(outputViews[SourceSlot].Location().Y + outputViews[SourceSlot].Height() + AppEnvironment.LayoutMarginE);
		sourcePanel.Render();

		customPanels = this.CreateCustomPanels();
		extraPanels = this.CloseForm();
		panels = new InfoPanel[1 + customPanels.Length + extraPanels.Length];
		panels[j++] = sourcePanel;
		for (int k = 0; k < customPanels.Length; k++)
		{
			panels[j++] = customPanels[k];
		}
		for (int k = 0; k < extraPanels.Length; k++)
		{
			panels[j++] = extraPanels[k];
		}
		return panels;
	}

	/// <summary>
	/// Output column: one bubble per caption, caption k showing slot 5 + k, each with save as and
	/// copy. The bubbles auto-size and are pinned: the first open one fills the column, and F8
	/// floats it over the window and back, which SplitPanelHost does only with such a bubble.
	/// </summary>
	protected sealed override InfoPanel[] GetOverlayLayers()
	{
		string[] captions = this.BeginTransition();
		string[] tips = this.EndTransition();
		TextButton.SimpleClickHandler[] handlers = null;
		int slot = 0;

		outputSources = this.StopRendering();
		// The input slots line up one-to-one with the captions.
		if (outputSources.Length != captions.Length || FirstBuiltSlot + captions.Length > SlotCount)
		{
			throw new InvalidStateException();
		}
		outputPanels = new InfoPanel[captions.Length];
		for (int k = 0; k < captions.Length; k++)
		{
			slot = FirstBuiltSlot + k;
			handlers = new TextButton.SimpleClickHandler[2];
			handlers[0] = this.CreateSaveHandler(slot);
			handlers[1] = this.CreateCopyHandler(slot);
			outputPanels[k] = new InfoPanel(captions[k], 262146u, handlers, true, true, true, 1, true, true, false, false, (CollapsiblePanel.ActivatedHandler)null, (CollapsiblePanel.DeactivatedHandler)null, true, true);
			outputViews[slot] = OutputView.Create(outputPanels[k], 0xFF000000u, 0xFF000000u, new Point(0, 0), new Size(AppEnvironment.LayoutMarginF, AppEnvironment.LayoutMarginG), (OutputView.PlainClickHandler)null, (OutputView.ResizeHandler)null, true, true, k < tips.Length ? tips[k] : string.Empty);
			outputPanels[k].SetTop(outputViews[slot].Location().Y + outputViews[slot].Height() + AppEnvironment.LayoutMarginE);
			outputPanels[k].Render();
		}
		return outputPanels;
	}

	private TextButton.SimpleClickHandler CreateSaveHandler(int slot)
	{
		return delegate { this.SaveSlotAs(slot); };
	}

	private TextButton.SimpleClickHandler CreateCopyHandler(int slot)
	{
		return delegate { this.CopySlot(slot); };
	}

	/// <summary>
	/// The save as and copy buttons of the settings groups share this handler, which cannot tell
	/// which button or group called it; saving and copying go through the output bubbles.
	/// </summary>
	protected void NoOpHandler()
	{
	}

	/// <summary>
	/// True when slot n holds an image.
	/// </summary>
	protected bool HasSlot(int n)
	{
		return SlotImages[n] != null;
	}

	/// <summary>
	/// True when slot n holds its image, its view and its preview.
	/// </summary>
	protected bool HasFullSlot(int n)
	{
		return SlotImages[n] != null && slotViews[n] != null && slotPreviews[n] != null;
	}

	/// <summary>
	/// Empties slot n. A buffer another slot also holds is only dropped, not disposed.
	/// </summary>
	protected void ClearSlot(int n)
	{
		ReleaseEntry(SlotImages, n);
		ReleaseEntry(slotViews, n);
		ReleaseEntry(slotPreviews, n);
	}

	private static void ReleaseEntry(PixelBuffer[] buffers, int n)
	{
		PixelBuffer buffer = buffers[n];
		buffers[n] = null;
		if (buffer == null)
		{
			return;
		}
		for (int k = 0; k < buffers.Length; k++)
		{
			if (buffers[k] == buffer)
			{
				return;
			}
		}
		buffer.Dispose();
	}

	/// <summary>
	/// Copy of image fitted inside width x height; flag lets a small image grow to fill the box.
	/// Null on failure.
	/// </summary>
	private static PixelBuffer FitImage(PixelBuffer image, int width, int height, bool flag)
	{
		int fitWidth = 0;
		int fitHeight = 0;

		if (!image.TryDispatchIntRefPair(width, height, ref fitWidth, ref fitHeight, flag))
		{
			return null;
		}
		if (fitWidth == image.GetOriginX() && fitHeight == image.GetOriginY())
		{
			return image.Desaturate(9u);
		}
		return image.Contrast(9u, fitWidth, fitHeight);
	}

	/// <summary>
	/// Makes the view and the preview of slot n from its image. On failure the slot is emptied.
	/// </summary>
	protected bool CreateSlotFromSource(int n, int viewWidth, int viewHeight, int previewWidth, int previewHeight, bool flag, int originX, int originY, int areaLeft, int areaTop, int areaRight, int areaBottom)
	{
		if (SlotImages[n] == null)
		{
			return false;
		}
		ReleaseEntry(slotViews, n);
		ReleaseEntry(slotPreviews, n);
		slotViews[n] = FitImage(SlotImages[n], viewWidth, viewHeight, flag);
		slotPreviews[n] = FitImage(SlotImages[n], previewWidth, previewHeight, flag);
		if (slotViews[n] == null || slotPreviews[n] == null)
		{
			ClearSlot(n);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Makes only the preview of slot n, when it shares the view of slot n - 1 that has none.
	/// </summary>
	protected bool CreateSlotFromPrevious(int n, int previewWidth, int previewHeight, bool flag, int originX, int originY, int areaLeft, int areaTop, int areaRight, int areaBottom)
	{
		if (SlotImages[n] == null)
		{
			return false;
		}
		ReleaseEntry(slotPreviews, n);
		slotPreviews[n] = FitImage(SlotImages[n], previewWidth, previewHeight, flag);
		if (slotPreviews[n] == null)
		{
			ClearSlot(n);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Keeps slot n as it is, remaking its view only when it has none.
	/// </summary>
	protected bool ComputeSlot(int n, int viewWidth, int viewHeight, bool flag, int originX, int originY, int areaLeft, int areaTop, int areaRight, int areaBottom)
	{
		if (SlotImages[n] == null)
		{
			return false;
		}
		if (slotViews[n] == null)
		{
			slotViews[n] = FitImage(SlotImages[n], viewWidth, viewHeight, flag);
		}
		return slotViews[n] != null;
	}

	/// <summary>
	/// Called by the pool after each slot of a run, rebuilt or kept.
	/// </summary>
	protected void RecordSlotOrder(int firstRebuilt, int n, bool viewRemade)
	{
		completedSlot = n;
	}

	/// <summary>
	/// Discards slot and every later one, then lets the derived form drop what it built from them.
	/// Ignored during a widget reset; put off until the end of a run in progress.
	/// </summary>
	protected void RefreshFrom(int slot)
	{
		if (SuspendDepth > 0)
		{
			return;
		}
		if (CurrentRequest != null)
		{
			if (pendingRefresh < 0 || slot < pendingRefresh)
			{
				pendingRefresh = slot;
			}
			return;
		}
		for (int n = slot; n < SlotCount; n++)
		{
			ClearSlot(n);
			ShowSlot(n);
		}
		this.OnRefreshed(slot);
		if (FirstDirtySlot < 0 || slot < FirstDirtySlot)
		{
			FirstDirtySlot = slot;
		}
		UpdateGroups(slot, false);
	}

	/// <summary>
	/// Enables reset, and apply where there is a photo, on the groups from slot on.
	/// </summary>
	protected void RefreshSlotsFrom(int slot)
	{
		UpdateGroups(slot, true);
	}

	private void UpdateGroups(int slot, bool resetEnabled)
	{
		for (int n = Math.Max(slot, FirstBuiltSlot); n < SlotCount; n++)
		{
			if (SlotContainers[n] != null && SlotImages[n] == null)
			{
				SlotContainers[n].ApplyInnerState(resetEnabled, SlotImages[0] != null);
			}
		}
	}

	/// <summary>
	/// The settings bubble panel was activated: its output bubble is opened in the output column
	/// and the other output bubbles are closed, and the output bubble is made the active one when
	/// activate is set. The settings bubble stays open.
	/// </summary>
	protected void NotifySlotChanged(CollapsiblePanel panel, bool activate)
	{
		int slot = -1;

		for (int n = FirstBuiltSlot; n < SlotCount; n++)
		{
			if (SlotContainers[n] == panel && outputContainers[n] != null)
			{
				slot = n;
			}
		}
		if (slot < 0)
		{
			return;
		}
		for (int n = FirstBuiltSlot; n < SlotCount; n++)
		{
			// Expand shrinks a bubble to its caption and Collapse2 opens it, despite the names.
			if (n != slot && outputContainers[n] != null && !outputContainers[n].IsCollapsedState())
			{
				outputContainers[n].Expand();
			}
		}
		if (outputContainers[slot].IsCollapsedState())
		{
			outputContainers[slot].Collapse2();
		}
		if (activate)
		{
			outputContainers[slot].Activate2();
		}
	}

	/// <summary>
	/// Starts a run that builds every missing slot up to slot. Without a photo, or with every slot
	/// built, there is nothing to do; while a run is in progress it is put off until its end.
	/// </summary>
	protected void ProcessSlot(int slot)
	{
		int first = -1;

		// Checked first: a photo being opened is not in slot 0 until its run ends.
		if (CurrentRequest != null)
		{
			if (slot > pendingSlot)
			{
				pendingSlot = slot;
			}
			return;
		}
		if (SlotImages[0] == null)
		{
			return;
		}
		for (int n = FirstBuiltSlot; n <= slot; n++)
		{
			if (SlotImages[n] == null)
			{
				first = n;
				break;
			}
		}
		if (first < 0)
		{
			return;
		}
		if (!StartRequest((ProcessingRequest)this.CreateFrameState(false, slot, false, SlotImages[SourceSlot].GetOriginX(), SlotImages[SourceSlot].GetOriginY(), false, false, false, false, false), first))
		{
			// Only the cycle started when the window loads can hold the timer here.
			pendingSlot = slot;
		}
	}

	/// <summary>
	/// Makes a request: Options from CreateOutput, the kind from fromFile (open), fromClipboard
	/// and save, LastSlot from toSlot.
	/// </summary>
	protected sealed override object CreateFrameState(bool flag, int toSlot, bool preview, int width, int height, bool fromClipboard, bool fromFile, bool refresh, bool save, bool reserved)
	{
		ProcessingRequest request = new ProcessingRequest();

		request.Options = this.CreateOutput(width, height, flag, toSlot, preview, fromClipboard, fromFile, refresh, save);
		request.OpenFromFile = fromFile;
		request.OpenFromClipboard = fromClipboard;
		request.SaveToFile = save;
		request.LastSlot = toSlot;
		return request;
	}

	/// <summary>
	/// Hands the request to the frame timer; false when another run holds it.
	/// </summary>
	private bool StartRequest(ProcessingRequest request, int first)
	{
		int token = 0;

		if (!this.TryAcquireToken(ref token))
		{
			return false;
		}
		request.FirstSlot = first;
		completedSlot = -1;
		CurrentRequest = request;
		this.StartLoop(request, token);
		return true;
	}

	/// <summary>
	/// Open button and Ctrl+O: the photo from the file the user picks.
	/// </summary>
	private void OpenFromFile()
	{
		string path = InfoPanel.SyncRoot.OpenImageFile();

		if (path != string.Empty)
		{
			OpenSource(path, null);
		}
	}

	/// <summary>
	/// Browse button and Ctrl+B: the photo from the picture on the clipboard.
	/// </summary>
	private void OpenFromClipboard()
	{
		Bitmap picture = null;

		try
		{
			if (Clipboard.ContainsImage())
			{
				picture = (Bitmap)Clipboard.GetImage();
			}
		}
		catch (Exception)
		{
			picture = null;
		}
		if (picture == null)
		{
			MessageBox.Show("There was a problem pasting the image, as the clipboard holds none!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			return;
		}
		OpenSource(string.Empty, picture);
	}

	/// <summary>
	/// Drops every slot and starts the run that makes the photo slots 0-4, from the file path or,
	/// when it is given, from picture. False when a run is in progress.
	/// </summary>
	internal bool OpenSource(string path, Bitmap picture)
	{
		ProcessingRequest request = null;

		if (CurrentRequest != null)
		{
			return false;
		}
		RefreshFrom(0);
		request = (ProcessingRequest)this.CreateFrameState(false, SourceSlot, false, 0, 0, picture != null, picture == null, false, false, false);
		request.Path = path;
		request.Picture = picture;
		return StartRequest(request, 0);
	}

	/// <summary>
	/// Save as on an output: the image of slot, in the type the user picks.
	/// </summary>
	private void SaveSlotAs(int slot)
	{
		string path = string.Empty;

		if (SlotImages[slot] == null || CurrentRequest != null)
		{
			return;
		}
		path = InfoPanel.SyncRoot.SaveImageFile();
		if (path != string.Empty)
		{
			SaveSlot(slot, path);
		}
	}

	/// <summary>
	/// Starts the run that writes the image of slot to path, as png or bmp for those extensions and
	/// as jpg otherwise. False when there is nothing to save or a run is in progress.
	/// </summary>
	internal bool SaveSlot(int slot, string path)
	{
		ProcessingRequest request = null;

		if (SlotImages[slot] == null || CurrentRequest != null)
		{
			return false;
		}
		if (!this.SaveImage(SlotImages[slot], false))
		{
			return false;
		}
		request = (ProcessingRequest)this.CreateFrameState(false, slot, false, SlotImages[slot].GetOriginX(), SlotImages[slot].GetOriginY(), false, false, false, true, false);
		request.Path = path;
		return StartRequest(request, slot);
	}

	/// <summary>
	/// Copy on an output: the image of slot goes to the clipboard.
	/// </summary>
	internal bool CopySlot(int slot)
	{
		Bitmap bitmap = null;

		if (SlotImages[slot] == null || CurrentRequest != null)
		{
			return false;
		}
		bitmap = SlotImages[slot].ToBitmap();
		if (bitmap == null)
		{
			return false;
		}
		// The clipboard keeps the bitmap, so it is not disposed here.
		return PixelBuffer.SetClipboardImage(bitmap);
	}

	/// <summary>
	/// Pool side of a run. The first cycle, started when the window loads, has no request.
	/// </summary>
	protected sealed override void HandleTick(object state)
	{
		ProcessingRequest request = state as ProcessingRequest;

		if (request == null)
		{
			return;
		}
		if (request.OpenFromFile || request.OpenFromClipboard)
		{
			request.Succeeded = LoadPhoto(request);
			return;
		}
		if (request.SaveToFile)
		{
			request.Succeeded = WritePhoto(request);
			return;
		}
		request.Succeeded = this.ProcessPipeline(request.Options, SlotImages, request.LastSlot, request.FirstSlot, slotViews, slotPreviews, AppEnvironment.LayoutMarginF, AppEnvironment.LayoutMarginG, AppEnvironment.LayoutMarginF, AppEnvironment.LayoutMarginG, 0, 0, 0, 0, false, 0, 0);
	}

	/// <summary>
	/// Makes the photo from the request's picture or file into slots 0-4, with the view of slot 4.
	/// A file that is not an image fails here.
	/// </summary>
	private bool LoadPhoto(ProcessingRequest request)
	{
		Bitmap picture = request.Picture;
		PixelBuffer photo = null;

		request.Picture = null;
		try
		{
			if (picture == null)
			{
				picture = new Bitmap(request.Path);
			}
			photo = PooledBitmap.CreateFromBitmap(11u, picture);
		}
		catch (Exception)
		{
			photo = null;
		}
		if (picture != null)
		{
			picture.Dispose();
		}
		if (photo == null)
		{
			return false;
		}
		for (int n = 0; n <= SourceSlot; n++)
		{
			SlotImages[n] = photo;
		}
		slotViews[SourceSlot] = FitImage(photo, AppEnvironment.LayoutMarginF, AppEnvironment.LayoutMarginG, false);
		return slotViews[SourceSlot] != null;
	}

	/// <summary>
	/// Writes the image of slot LastSlot to the request's path.
	/// </summary>
	private bool WritePhoto(ProcessingRequest request)
	{
		string path = request.Path;
		string name = path.ToLower();
		long length = 0;

		if (name.EndsWith(".png"))
		{
			return SlotImages[request.LastSlot].SavePng(ref path, true, false, ref length);
		}
		if (name.EndsWith(".bmp"))
		{
			return SlotImages[request.LastSlot].SaveBmp(ref path, true, false, ref length);
		}
		return SlotImages[request.LastSlot].SaveJpeg(ref path, true, false, ref length);
	}

	/// <summary>
	/// Periodic check on the UI thread while the pool works; the run may end as soon as the work has.
	/// </summary>
	protected sealed override void ProcessFrame(ref bool done)
	{
		done = true;
	}

	/// <summary>
	/// UI side of the end of a run: the outputs are shown, the derived form updates its widgets,
	/// the groups' buttons follow, and what was put off during the run is started.
	/// </summary>
	protected sealed override void HandleUpdate(object state)
	{
		ProcessingRequest request = state as ProcessingRequest;

		if (request == null)
		{
			this.OnResumeRender();
			RunPendingLater();
			return;
		}
		for (int n = SourceSlot; n < SlotCount; n++)
		{
			ShowSlot(n);
		}
		try
		{
			this.ReleaseRequest(request);
		}
		finally
		{
			CurrentRequest = null;
		}
		if (request.OpenFromFile || request.OpenFromClipboard)
		{
			if (request.Succeeded)
			{
				FirstDirtySlot = 0;
				RefreshSlotsFrom(FirstBuiltSlot);
			}
			else
			{
				for (int n = 0; n <= SourceSlot; n++)
				{
					ClearSlot(n);
				}
				ShowSlot(SourceSlot);
				MessageBox.Show("There was a problem opening the image, as the chosen file or picture could not be read as one!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		else if (request.SaveToFile)
		{
			if (!request.Succeeded)
			{
				MessageBox.Show("There was a problem saving the image to the chosen file!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		else
		{
			for (int n = request.FirstSlot; n <= completedSlot; n++)
			{
				if (SlotContainers[n] != null && SlotContainers[n].IsInteractive() && SlotImages[n] != null)
				{
					SlotContainers[n].CloseCapture();
				}
			}
			if (request.Succeeded)
			{
				FirstDirtySlot = -1;
			}
		}
		// The timer disabled the bubbles for the run; with drawOnlyWhenIdle off they come back
		// only here, once the outputs and buttons are up to date.
		this.OnResumeRender();
		RunPendingLater();
	}

	private void RunPendingLater()
	{
		if (pendingRefresh >= 0 || pendingSlot >= 0)
		{
			// The timer still holds the run until HandleUpdate returns, so the put-off work waits
			// for the next message.
			this.BeginInvoke(new MethodInvoker(this.RunPending));
		}
	}

	private void RunPending()
	{
		int refresh = pendingRefresh;
		int slot = pendingSlot;

		pendingRefresh = -1;
		pendingSlot = -1;
		if (refresh >= 0)
		{
			RefreshFrom(refresh);
		}
		if (slot >= 0)
		{
			ProcessSlot(slot);
		}
	}

	/// <summary>
	/// Shows the view of slot n in its output view, or empties the output view.
	/// </summary>
	private void ShowSlot(int n)
	{
		if (outputViews[n] == null || shownViews[n] == slotViews[n])
		{
			return;
		}
		// A view of the same size would count as unchanged, so the old one is removed first.
		outputViews[n].SetSecondaryImage(null);
		if (slotViews[n] != null)
		{
			outputViews[n].SetSecondaryImage(slotViews[n]);
		}
		shownViews[n] = slotViews[n];
	}

	protected sealed override void HandleF1()
	{
	}

	protected sealed override void HandleF2()
	{
	}

	protected sealed override void HandleF3()
	{
	}

	protected sealed override void HandleF4()
	{
	}

	protected sealed override void HandleF5()
	{
	}

	protected sealed override void HandleF6()
	{
	}

	protected sealed override void HandleF7()
	{
	}
}
