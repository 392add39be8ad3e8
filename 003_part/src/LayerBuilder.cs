/*
 * Builds slot 5 from the image in slot 4 and gives the form its panels, captions and indices, with
 * subclasses adding the rest through abstract hooks. CreateOutput stores the setup pane's selected
 * index in an OperationState. ProcessPipeline reads that index to pick the frame for the plus
 * overlay and the slot 5 result. ProcessPipeline builds a base bitmap, nine grid tiles and two
 * overlays once, keeps them in fields until OnRefreshed releases them, and merges them into slot
 * 5. ReleaseRequest checks each finished request, refreshes the setup pane's grid when slot 5 is
 * in range, and hands the request to ApplyRequest.
 */
using System.Drawing;

/// <summary>Base form that builds the layers of the sketch preview.</summary>
internal abstract partial class LayerBuilder : ComparisonFormBase
{
    private const int m_reserved_first = 0;

    private const int m_reserved_second = 0;

    protected const int LayerSix = 6;

    protected const int LayerFour = 4;

    protected const int LayerFive = 5;

    /// <summary>Panel with editing functions.</summary>
    private GridCell m_setup_pane;

    /// <summary>Base bitmap derived from the source layer.</summary>
    private PixelBuffer m_square_bitmap_refb;

    /// <summary>First overlay bitmap.</summary>
    private PixelBuffer m_square_bitmap_minus;

    /// <summary>Second overlay bitmap.</summary>
    private PixelBuffer m_square_bitmap_plus;

    /// <summary>Composite layer if one is ready.</summary>
    protected PixelBuffer CompositeLayer;

    /// <summary>Pooled work block.</summary>
    private PooledBlock m_options__depth;

    /// <summary>Are we waiting for the panel selection to settle? (true/false)</summary>
    private bool m_scene_waiting = false;

    /// <summary>
    /// Indices that StopRendering appends after the fixed index 4; null or empty leaves the result
    /// as just {4}.
    /// </summary>
    protected abstract int[] GetExtraIndices();

    /// <summary>
    /// Called at the end of ProcessPipeline with the same arguments, unless target_index is 5. The
    /// options argument is OperationState.Payload, not the OperationState itself.
    /// </summary>
    protected abstract bool ProcessRemainingLayers(object options, PixelBuffer[] images, int target_index, int item_list_index, PixelBuffer[] work_image, PixelBuffer[] ending_image, int request_id, int zoom_level, int zoom_level_correction, int popup_menu_id, int parent_x, int parent_y, int parent_width, int parent_height, bool borders_painting, int borders_painting_state, int extra_state);

    /// <summary>
    /// Captions that BeginTransition appends after "Sketch - created image".
    /// </summary>
    protected abstract string[] GetExtraCaptions();

    /// <summary>
    /// Strings that EndTransition returns with nothing placed before them; null or empty gives an
    /// empty array.
    /// </summary>
    protected abstract string[] MinimizeWindow();

    /// <summary>
    /// Panels that CreateCustomPanels places after the setup pane, which is always at index 0.
    /// </summary>
    protected abstract InfoPanel[] EnterFullScreen();

    /// <summary>
    /// Panels that CloseForm returns as they are; null or empty gives an empty array.
    /// </summary>
    protected abstract InfoPanel[] GetScreenWidth();

    /// <summary>
    /// Called last in OnRefreshed with the same index, after this class has released its own
    /// bitmaps for that index.
    /// </summary>
    protected abstract void OnLayersReleased(int item_list_index);

    /// <summary>
    /// Receives every argument of CreateOutput unchanged; its result becomes
    /// OperationState.Payload.
    /// </summary>
    protected abstract object CreateStateObject(int detail_level, int quality_level, bool anti_aliasing, int background_color, bool transparent, bool cancelled, bool dirty, bool visible, bool locked);

    /// <summary>
    /// Last step of every path through ReleaseRequest that passes the argument checks.
    /// </summary>
    protected abstract void ApplyRequest(ComparisonFormBase.ProcessingRequest request);

    /// <summary>Prepared sample tile images.</summary>
    private PixelBuffer[] m_sample_positions = new PixelBuffer[9];

    /// <summary>Base address of the pooled work block.</summary>
    private unsafe uint* p_scene_bitmap = null;

    /// <summary>Constructor.</summary>
    public unsafe LayerBuilder()
        : base(true, false, true, true, true, true, false)
    {
        // The constructor throws if the 1024-byte block cannot be obtained, so a constructed
        // instance always has a block behind p_scene_bitmap.
        this.m_options__depth = BlockAllocator.AllocateStandardBytes(1024, false);
        if (this.m_options__depth == null)
        {
            throw new InvalidStateException();
        }
        // Reads the block as 32-bit words, so its 1024 bytes give 256 uint entries.
        this.p_scene_bitmap = (uint*)this.m_options__depth.baseAddress;
    }

    /// <summary>
    /// Fourth setup-pane callback. It processes slot 5 unless m_scene_waiting is set, which happens
    /// only around the Select(0) call in dn_zeroizing_scene_waiting.
    /// </summary>
    private void fi_scene_creation_ready()
    {
        if (!this.m_scene_waiting)
            this.ProcessSlot(5);
    }

    /// <summary>Reset the panel selection while suspended, then refresh.</summary>
    private void dn_zeroizing_scene_waiting()
    {
        // SuspendDepth is raised only around the reset and is lowered again before RefreshFrom and
        // RefreshSlotsFrom run. The refresh therefore runs at the caller's suspend depth.
        SuspendDepth++;
        this.m_scene_waiting = true;
        this.m_setup_pane.Select(0);
        this.m_scene_waiting = false;
        SuspendDepth--;
        this.RefreshFrom(5);
        this.RefreshSlotsFrom(5);
        // Capture is polled only when slot 5's container accepts interaction.
        if (SlotContainers[5].IsInteractive())
            SlotContainers[5].PollCapture();
    }

    /// <summary>
    /// Activation handler of the setup pane. It polls capture only if slot 0 has an image, slot 5
    /// is interactive and capturing, and no request is pending. It always forwards the event to
    /// NotifySlotChanged afterwards.
    /// </summary>
    private void jw_on_mouse_down(CollapsiblePanel arguments)
    {
        if (SlotImages[0] != null && SlotContainers[5].IsInteractive() && SlotContainers[5].QueryCapture() && CurrentRequest == null)
            SlotContainers[5].PollCapture();
        this.NotifySlotChanged(arguments, false);
    }

    /// <summary>
    /// Cell callback of the grid: any cell selection refreshes from slot 5, whichever cell was
    /// picked.
    /// </summary>
    private void nv_make_preview_image(GridCell image)
    {
        this.RefreshFrom(5);
    }

    /// <summary>Create setup pane.</summary>
    private InfoPanel lw_setup_pane_creation()
    {
        InfoPanel pane = null;
        string pane_title = "Sketch - creation options";
        int options = 262158;
        // Callback order matters: the first two do nothing, the third resets the selection
        // (dn_zeroizing_scene_waiting) and the fourth processes slot 5 (fi_scene_creation_ready).
        TextButton.SimpleClickHandler[] callbacks = new TextButton.SimpleClickHandler[4];
        callbacks[0] = new TextButton.SimpleClickHandler(this.NoOpHandler);
        callbacks[1] = new TextButton.SimpleClickHandler(this.NoOpHandler);
        callbacks[2] = new TextButton.SimpleClickHandler(this.dn_zeroizing_scene_waiting);
        callbacks[3] = new TextButton.SimpleClickHandler(this.fi_scene_creation_ready);
        pane = new InfoPanel(pane_title, (uint)options, callbacks, true, false, false, 1, true, true, false, false, new CollapsiblePanel.ActivatedHandler(this.jw_on_mouse_down), (CollapsiblePanel.DeactivatedHandler)null, true, true);
        // The grid is sized by the same layout metrics that ProcessPipeline passes to
        // TryDispatchEightRefs when it builds the tiles.
        this.m_setup_pane = GridCell.CreateWithOptions(pane, 0u, new System.Drawing.Point(0, 0), new System.Drawing.Size(AppEnvironment.LayoutMetric05, AppEnvironment.LayoutBandE), new GridCell.CellCallback(this.nv_make_preview_image), true, true);
        // Starts with the first cell selected, so CreateOutput reads index 0 until the user picks
        // another cell.
        this.m_setup_pane.Select(0);
        // Places the pane directly below the grid: top = grid Y + grid height.
        pane.SetTop(this.m_setup_pane.Location().Y + this.m_setup_pane.Height());
        pane.Render();
        return pane;
    }

    /// <summary>
    /// length1 is 0, so the result has exactly as many entries as GetScreenWidth returned, in the
    /// same order. For example, 3 panels give an array of 3.
    /// </summary>
    protected sealed override InfoPanel[] CloseForm()
    {
        int length1 = 0;
        int length2 = 0;
        InfoPanel[] tab_GUI_panes_0 = null;
        InfoPanel[] create_the_new_project__GUI_panes = new InfoPanel[0];
        tab_GUI_panes_0 = this.GetScreenWidth();
        if (tab_GUI_panes_0 == null || tab_GUI_panes_0.Length == 0)
        {
            create_the_new_project__GUI_panes = new InfoPanel[length1];
        }
        else
        {
            create_the_new_project__GUI_panes = new InfoPanel[length1 + tab_GUI_panes_0.Length];
        }
        if (tab_GUI_panes_0 != null)
        {
            for (int i = 0; i < tab_GUI_panes_0.Length; i++)
            {
                create_the_new_project__GUI_panes[length2] = tab_GUI_panes_0[i];
                length2++;
            }
        }
        return create_the_new_project__GUI_panes;
    }

    /// <summary>
    /// The fixed prefix is empty, so a non-empty result holds the same strings as MinimizeWindow
    /// returned, in the same order, in a newly built array.
    /// </summary>
    protected sealed override string[] EndTransition()
    {
        int j = 0;
        string[] mici_alati_3 = null;
        string[] all_tool_tips = null;
        string[] create_the_new_project_tool_tips = new string[0];
        mici_alati_3 = this.MinimizeWindow();
        if (mici_alati_3 == null || mici_alati_3.Length == 0)
        {
            all_tool_tips = create_the_new_project_tool_tips;
        }
        else
        {
            all_tool_tips = new string[create_the_new_project_tool_tips.Length + mici_alati_3.Length];
            for (int i = 0; i < create_the_new_project_tool_tips.Length; i++)
            {
                all_tool_tips[j] = create_the_new_project_tool_tips[i];
                j++;
            }
            for (int k = 0; k < mici_alati_3.Length; k++)
            {
                all_tool_tips[j] = mici_alati_3[k];
                j++;
            }
        }
        return all_tool_tips;
    }

    /// <summary>Create control panels, the setup pane first.</summary>
    protected sealed override InfoPanel[] CreateCustomPanels()
    {
        InfoPanel[] one_panel = null;
        InfoPanel[] sve_headeri = null;
        int length = 1;
        int j = 0;
        one_panel = this.EnterFullScreen();
        if (one_panel == null || one_panel.Length == 0)
        {
            sve_headeri = new InfoPanel[length];
        }
        else
        {
            sve_headeri = new InfoPanel[length + one_panel.Length];
        }
        sve_headeri[j] = this.lw_setup_pane_creation();
        j++;
        if (one_panel != null)
        {
            for (int i = 0; i < one_panel.Length; i++)
            {
                sve_headeri[j] = one_panel[i];
                j++;
            }
        }
        return sve_headeri;
    }

    /// <summary>
    /// Index 4 always comes first. For example, GetExtraIndices returning {6, 7} gives {4, 6, 7}.
    /// </summary>
    protected sealed override int[] StopRendering()
    {
        int j = 0;
        int[] mici_alati_2 = null;
        int[] create_the_new_project_tool_tips = null;
        int[] create_the_new_project__generic_tool_tips__0 = new int[1];
        create_the_new_project__generic_tool_tips__0[0] = 4;
        int[] create_the_new_project__generic_tool_tips = create_the_new_project__generic_tool_tips__0;
        mici_alati_2 = this.GetExtraIndices();
        if (mici_alati_2 == null || mici_alati_2.Length == 0)
        {
            create_the_new_project_tool_tips = create_the_new_project__generic_tool_tips;
        }
        else
        {
            create_the_new_project_tool_tips = new int[create_the_new_project__generic_tool_tips.Length + mici_alati_2.Length];
            for (int i = 0; i < create_the_new_project__generic_tool_tips.Length; i++)
            {
                create_the_new_project_tool_tips[j] = create_the_new_project__generic_tool_tips[i];
                j++;
            }
            for (int k = 0; k < mici_alati_2.Length; k++)
            {
                create_the_new_project_tool_tips[j] = mici_alati_2[k];
                j++;
            }
        }
        return create_the_new_project_tool_tips;
    }

    /// <summary>
    /// The fixed caption always comes first, followed by any captions from GetExtraCaptions.
    /// </summary>
    protected sealed override string[] BeginTransition()
    {
        int j = 0;
        string[] mici_alati_1 = null;
        string[] create_the_new_project__generic_tool_tips__0 = new string[1];
        create_the_new_project__generic_tool_tips__0[0] = "Sketch - created image";
        string[] create_the_new_project__generic_tool_tips = create_the_new_project__generic_tool_tips__0;
        string[] create_the_new_project_tool_tips = null;
        mici_alati_1 = this.GetExtraCaptions();
        if (mici_alati_1 == null || mici_alati_1.Length == 0)
        {
            create_the_new_project_tool_tips = create_the_new_project__generic_tool_tips;
        }
        else
        {
            create_the_new_project_tool_tips = new string[create_the_new_project__generic_tool_tips.Length + mici_alati_1.Length];
            for (int i = 0; i < create_the_new_project__generic_tool_tips.Length; i++)
            {
                create_the_new_project_tool_tips[j] = create_the_new_project__generic_tool_tips[i];
                j++;
            }
            for (int k = 0; k < mici_alati_1.Length; k++)
            {
                create_the_new_project_tool_tips[j] = mici_alati_1[k];
                j++;
            }
        }
        return create_the_new_project_tool_tips;
    }

    /// <summary>Create a new options data object.</summary>
    protected sealed override object CreateOutput(int detail_level, int quality_level, bool anti_aliasing, int background_color, bool transparent, bool cancelled, bool dirty, bool visible, bool locked)
    {
        LayerBuilder.OperationState options_data = null;
        options_data = new LayerBuilder.OperationState();
        options_data.IsTransparent = transparent;
        options_data.IsVisible = visible;
        options_data.IsLocked = locked;
        options_data.IsDirty = dirty;
        options_data.IsCancelled = cancelled;
        options_data.Payload = this.CreateStateObject(detail_level, quality_level, anti_aliasing, background_color, transparent, cancelled, dirty, visible, locked);
        if (options_data.IsDirty)
            return options_data;
        if (options_data.IsCancelled)
            return options_data;
        if (options_data.IsLocked)
            return options_data;
        options_data.Extent = this.m_setup_pane.SelectedIndex();
        return options_data;
    }

    /// <summary>
    /// Returns true without reading either argument.
    /// </summary>
    protected sealed override bool SaveImage(PixelBuffer options, bool closing_form)
    {
        return true;
    }

    /// <summary>
    /// The grid is left alone on the OpenFromFile, OpenFromClipboard and SaveToFile paths. Only
    /// success and failure results can change it.
    /// </summary>
    protected sealed override void ReleaseRequest(ComparisonFormBase.ProcessingRequest e)
    {
        // The request must carry an OperationState in Options; anything else is rejected before
        // any state changes.
        if (e == null)
        {
            throw new InvalidArgumentException();
        }
        if (e.Options == null)
        {
            throw new InvalidArgumentException();
        }
        if (!(e.Options is LayerBuilder.OperationState))
        {
            throw new InvalidArgumentException();
        }
        // When OpenFromFile, OpenFromClipboard or SaveToFile is set, the request is applied without
        // touching the setup pane's cells.
        if (e.OpenFromFile)
        {
            this.ApplyRequest(e);
            return;
        }
        if (e.OpenFromClipboard)
        {
            this.ApplyRequest(e);
            return;
        }
        if (e.SaveToFile)
        {
            this.ApplyRequest(e);
            return;
        }
        if (e.Succeeded)
        {
            // The grid is refilled only when the affected range FirstSlot..LastSlot includes slot 5.
            if (e.FirstSlot <= 5 && e.LastSlot >= 5)
            {
                this.m_setup_pane.SetCells(m_sample_positions);
            }
            this.ApplyRequest(e);
            return;
        }
        // A failed request whose range includes slot 5 empties the grid if slot 5 has no image,
        // and otherwise puts the cached tiles back.
        if (e.FirstSlot <= 5 && e.LastSlot >= 5)
        {
            if (SlotImages[5] == null)
            {
                this.m_setup_pane.ReplaceCells(null);
            }
            else
            {
                this.m_setup_pane.SetCells(m_sample_positions);
            }
        }
        this.ApplyRequest(e);
    }

    /// <summary>Release the bitmaps built for the given layer and above.</summary>
    protected sealed override void OnRefreshed(int item_list_index)
    {
        // The base bitmap and both overlays come from layer 4, so any index up to 4 releases all
        // three, and each field is set to null so ProcessPipeline rebuilds it.
        if (item_list_index <= 4)
        {
            if (this.m_square_bitmap_refb != null)
            {
                this.m_square_bitmap_refb.Dispose();
                this.m_square_bitmap_refb = null;
            }
            if (this.m_square_bitmap_minus != null)
            {
                this.m_square_bitmap_minus.Dispose();
                this.m_square_bitmap_minus = null;
            }
            if (this.m_square_bitmap_plus != null)
            {
                this.m_square_bitmap_plus.Dispose();
                this.m_square_bitmap_plus = null;
            }
        }
        // Below 5 the sample tiles and composite are released as well and the grid emptied; at
        // exactly 5 only the composite and plus overlay go, since the tiles and minus overlay
        // depend on layer 4 alone.
        if (item_list_index < 5)
        {
            if (this.CompositeLayer != null)
            {
                this.CompositeLayer.Dispose();
                this.CompositeLayer = null;
            }
            for (int i = 0; i < 9; i++)
            {
                if (this.m_sample_positions[i] != null)
                {
                    this.m_sample_positions[i].Dispose();
                    this.m_sample_positions[i] = null;
                }
            }
            // Clears the grid after its tiles are disposed.
            this.m_setup_pane.ReplaceCells(null);
        }
        // An index of exactly 5 releases only the composite and plus overlay here. Indices above 5
        // release nothing in this class.
        int released_index = item_list_index;
        if (released_index == 5 && this.CompositeLayer != null)
        {
            this.CompositeLayer.Dispose();
            this.CompositeLayer = null;
        }
        if (released_index == 5 && this.m_square_bitmap_plus != null)
        {
            this.m_square_bitmap_plus.Dispose();
            this.m_square_bitmap_plus = null;
        }
        // Always called, so the subclass hears about every index, including those above 5.
        this.OnLayersReleased(item_list_index);
    }

    /// <summary>Build the sample tiles, overlays and the composite layer, then pass on to the remaining layers.</summary>
    protected sealed override bool ProcessPipeline(object options, PixelBuffer[] images, int target_index, int item_list_index, PixelBuffer[] work_image, PixelBuffer[] ending_image, int request_id, int zoom_level, int zoom_level_correction, int popup_menu_id, int parent_x, int parent_y, int parent_width, int parent_height, bool borders_painting, int borders_painting_state, int extra_state)
    {
        LayerBuilder.OperationState data = null;
        bool scene_preview_ready = false;
        PixelBuffer held_bitmap = null;
        PixelBuffer swap_bitmap = null;
        PixelBuffer gui_temporary_bitmap = null;
        PixelBuffer overlay_bitmap = null;
        PixelBuffer combined_bitmap = null;
        int metric_1 = 0;
        int metric_2 = 0;
        int metric_3 = 0;
        int metric_4 = 0;
        int metric_5 = 0;
        int metric_6 = 0;
        int metric_7 = 0;
        int metric_8 = 0;
        PixelBuffer source_bitmap = null;
        // Checks only options, images and target_index; the other arrays are used without checks.
        if (options == null)
        {
            throw new InvalidArgumentException();
        }
        if (!(options is LayerBuilder.OperationState))
        {
            throw new InvalidArgumentException();
        }
        if (images == null)
        {
            throw new InvalidArgumentException();
        }
        if (target_index < 0 || target_index >= images.Length)
        {
            throw new InvalidArgumentException();
        }
        data = (LayerBuilder.OperationState)options;
        scene_preview_ready = false;
        // Indices up to 5 rebuild any missing cached parts and then slot 5. Higher indices only
        // recompute slot 5 through ComputeSlot.
        if (item_list_index <= 5)
        {
            // A failed build leaves the field null, so the next call tries again.
            if (this.m_square_bitmap_refb == null)
            {
                this.m_square_bitmap_refb = images[4].Desaturate(11u);
                if (this.m_square_bitmap_refb == null)
                {
                    return false;
                }
                if (!this.m_square_bitmap_refb.Smooth(false))
                {
                    this.m_square_bitmap_refb.Dispose();
                    this.m_square_bitmap_refb = null;
                    return false;
                }
            }
            // Only tile 0 is tested to decide whether all nine tiles are built.
            if (this.m_sample_positions[0] == null)
            {
                // Fills metric_1..metric_8 from the grid's layout size. Only metric_1 and metric_2
                // are used later, by Contrast.
                if (!SlotImages[4].TryDispatchEightRefs(AppEnvironment.LayoutMetric05, AppEnvironment.LayoutBandE, ref metric_1, ref metric_2, ref metric_3, ref metric_4, ref metric_5, ref metric_6, ref metric_7, ref metric_8, false))
                {
                    return false;
                }
                // Tile index i uses frame i + 2, so the nine tiles cover frames 2 to 10. For
                // example, tile 3 uses frame 5.
                for (int index = 0; index < 9; index++)
                {
                    gui_temporary_bitmap = images[4].Desaturate(11u);
                    if (gui_temporary_bitmap == null)
                    {
                        return false;
                    }
                    // The source part uses 0 as its first argument and the base part uses 2. Both
                    // use frame index + 2 with third argument 2.
                    if (!gui_temporary_bitmap.PresentFrameLocked(0, index + 2, 2, false))
                    {
                        gui_temporary_bitmap.Dispose();
                        gui_temporary_bitmap = null;
                        return false;
                    }
                    overlay_bitmap = this.m_square_bitmap_refb.Desaturate(11u);
                    if (overlay_bitmap == null)
                    {
                        gui_temporary_bitmap.Dispose();
                        gui_temporary_bitmap = null;
                        return false;
                    }
                    if (!overlay_bitmap.PresentFrameLocked(2, index + 2, 2, false))
                    {
                        gui_temporary_bitmap.Dispose();
                        gui_temporary_bitmap = null;
                        overlay_bitmap.Dispose();
                        overlay_bitmap = null;
                        return false;
                    }
                    // combined starts from the result of Desaturate on the source part and is then
                    // XORed with the base part.
                    combined_bitmap = gui_temporary_bitmap.Desaturate(11u);
                    if (combined_bitmap == null)
                    {
                        gui_temporary_bitmap.Dispose();
                        gui_temporary_bitmap = null;
                        overlay_bitmap.Dispose();
                        overlay_bitmap = null;
                        return false;
                    }
                    if (!combined_bitmap.XorWith(overlay_bitmap))
                    {
                        gui_temporary_bitmap.Dispose();
                        gui_temporary_bitmap = null;
                        overlay_bitmap.Dispose();
                        overlay_bitmap = null;
                        combined_bitmap.Dispose();
                        combined_bitmap = null;
                        return false;
                    }
                    // Both parts are disposed once the XOR is done, because only combined is used
                    // from here on.
                    gui_temporary_bitmap.Dispose();
                    gui_temporary_bitmap = null;
                    overlay_bitmap.Dispose();
                    overlay_bitmap = null;
                    // Second stage, repeated for both overlays and for slot 5: a buffer derived
                    // from the current result is shifted and filled with 32. The result itself is
                    // stretched and then XORed with that buffer.
                    gui_temporary_bitmap = combined_bitmap.Desaturate(11u);
                    if (gui_temporary_bitmap == null)
                    {
                        combined_bitmap.Dispose();
                        combined_bitmap = null;
                        return false;
                    }
                    if (!gui_temporary_bitmap.ShiftRegion(2, 250, 250, 250))
                    {
                        gui_temporary_bitmap.Dispose();
                        gui_temporary_bitmap = null;
                        combined_bitmap.Dispose();
                        combined_bitmap = null;
                        return false;
                    }
                    if (!gui_temporary_bitmap.Fill(32))
                    {
                        gui_temporary_bitmap.Dispose();
                        gui_temporary_bitmap = null;
                        combined_bitmap.Dispose();
                        combined_bitmap = null;
                        return false;
                    }
                    if (!combined_bitmap.StretchRegion(2, 25, 25, 25))
                    {
                        gui_temporary_bitmap.Dispose();
                        gui_temporary_bitmap = null;
                        combined_bitmap.Dispose();
                        combined_bitmap = null;
                        return false;
                    }
                    if (!combined_bitmap.XorWith(gui_temporary_bitmap))
                    {
                        gui_temporary_bitmap.Dispose();
                        gui_temporary_bitmap = null;
                        combined_bitmap.Dispose();
                        combined_bitmap = null;
                        return false;
                    }
                    // An occupied slot at this point throws instead of being overwritten.
                    if (this.m_sample_positions[index] != null)
                        throw new InvalidStateException();
                    // The Contrast result is the stored tile. Every other buffer is disposed, so
                    // only the finished tile remains from each pass.
                    this.m_sample_positions[index] = combined_bitmap.Contrast(6u, metric_1, metric_2);
                    if (this.m_sample_positions[index] == null)
                    {
                        gui_temporary_bitmap.Dispose();
                        gui_temporary_bitmap = null;
                        combined_bitmap.Dispose();
                        combined_bitmap = null;
                        return false;
                    }
                    gui_temporary_bitmap.Dispose();
                    gui_temporary_bitmap = null;
                    combined_bitmap.Dispose();
                    combined_bitmap = null;
                }
            }
            // The minus overlay uses fixed frame 24 for both parts, so it does not depend on the
            // grid selection.
            if (this.m_square_bitmap_minus == null)
            {
                this.m_square_bitmap_minus = this.m_square_bitmap_refb.Desaturate(11u);
                if (this.m_square_bitmap_minus == null)
                {
                    return false;
                }
                if (!this.m_square_bitmap_minus.PresentFrameLocked(2, 24, 2, false))
                {
                    this.m_square_bitmap_minus.Dispose();
                    this.m_square_bitmap_minus = null;
                    return false;
                }
                if (!this.m_square_bitmap_minus.FadeFull())
                {
                    this.m_square_bitmap_minus.Dispose();
                    this.m_square_bitmap_minus = null;
                    return false;
                }
                // held_bitmap keeps the faded base part while the field is reused for the source
                // part.
                held_bitmap = this.m_square_bitmap_minus;
                this.m_square_bitmap_minus = null;
                this.m_square_bitmap_minus = images[4].Desaturate(11u);
                if (this.m_square_bitmap_minus == null)
                {
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                if (!this.m_square_bitmap_minus.PresentFrameLocked(0, 24, 2, false))
                {
                    this.m_square_bitmap_minus.Dispose();
                    this.m_square_bitmap_minus = null;
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                if (!this.m_square_bitmap_minus.FadeFull())
                {
                    this.m_square_bitmap_minus.Dispose();
                    this.m_square_bitmap_minus = null;
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                if (!this.m_square_bitmap_minus.XorWith(held_bitmap))
                {
                    this.m_square_bitmap_minus.Dispose();
                    this.m_square_bitmap_minus = null;
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                held_bitmap.Dispose();
                held_bitmap = null;
                // Swaps roles: the XOR result moves to held_bitmap, and the field gets a buffer
                // derived from it for the shift and fill.
                held_bitmap = this.m_square_bitmap_minus;
                this.m_square_bitmap_minus = null;
                this.m_square_bitmap_minus = held_bitmap.Desaturate(11u);
                if (this.m_square_bitmap_minus == null)
                {
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                if (!this.m_square_bitmap_minus.ShiftRegion(2, 250, 250, 250))
                {
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    this.m_square_bitmap_minus.Dispose();
                    this.m_square_bitmap_minus = null;
                    return false;
                }
                if (!this.m_square_bitmap_minus.Fill(32))
                {
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    this.m_square_bitmap_minus.Dispose();
                    this.m_square_bitmap_minus = null;
                    return false;
                }
                // Swaps back so the field holds the XOR result again. That result is then
                // stretched and XORed with the shifted buffer, and this becomes the overlay.
                swap_bitmap = this.m_square_bitmap_minus;
                this.m_square_bitmap_minus = held_bitmap;
                held_bitmap = swap_bitmap;
                swap_bitmap = null;
                if (!this.m_square_bitmap_minus.StretchRegion(2, 25, 25, 25))
                {
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    this.m_square_bitmap_minus.Dispose();
                    this.m_square_bitmap_minus = null;
                    return false;
                }
                if (!this.m_square_bitmap_minus.XorWith(held_bitmap))
                {
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    this.m_square_bitmap_minus.Dispose();
                    this.m_square_bitmap_minus = null;
                    return false;
                }
                held_bitmap.Dispose();
                held_bitmap = null;
            }
            // The plus overlay uses frame data.Extent + 2 with third argument 0. For example,
            // Extent 3 gives frame 5. OnRefreshed releases it at index 5 along with the composite.
            if (this.m_square_bitmap_plus == null)
            {
                this.m_square_bitmap_plus = this.m_square_bitmap_refb.Desaturate(11u);
                if (this.m_square_bitmap_plus == null)
                {
                    return false;
                }
                if (!this.m_square_bitmap_plus.PresentFrameLocked(2, data.Extent + 2, 0, false))
                {
                    this.m_square_bitmap_plus.Dispose();
                    this.m_square_bitmap_plus = null;
                    return false;
                }
                if (!this.m_square_bitmap_plus.FadeFull())
                {
                    this.m_square_bitmap_plus.Dispose();
                    this.m_square_bitmap_plus = null;
                    return false;
                }
                held_bitmap = this.m_square_bitmap_plus;
                this.m_square_bitmap_plus = null;
                this.m_square_bitmap_plus = images[4].Desaturate(11u);
                if (this.m_square_bitmap_plus == null)
                {
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                if (!this.m_square_bitmap_plus.PresentFrameLocked(0, data.Extent + 2, 0, false))
                {
                    this.m_square_bitmap_plus.Dispose();
                    this.m_square_bitmap_plus = null;
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                if (!this.m_square_bitmap_plus.FadeFull())
                {
                    this.m_square_bitmap_plus.Dispose();
                    this.m_square_bitmap_plus = null;
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                if (!this.m_square_bitmap_plus.XorWith(held_bitmap))
                {
                    this.m_square_bitmap_plus.Dispose();
                    this.m_square_bitmap_plus = null;
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                held_bitmap.Dispose();
                held_bitmap = null;
                held_bitmap = this.m_square_bitmap_plus;
                this.m_square_bitmap_plus = null;
                this.m_square_bitmap_plus = held_bitmap.Desaturate(11u);
                if (this.m_square_bitmap_plus == null)
                {
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                if (!this.m_square_bitmap_plus.ShiftRegion(2, 250, 250, 250))
                {
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    this.m_square_bitmap_plus.Dispose();
                    this.m_square_bitmap_plus = null;
                    return false;
                }
                if (!this.m_square_bitmap_plus.Fill(32))
                {
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    this.m_square_bitmap_plus.Dispose();
                    this.m_square_bitmap_plus = null;
                    return false;
                }
                swap_bitmap = this.m_square_bitmap_plus;
                this.m_square_bitmap_plus = held_bitmap;
                held_bitmap = swap_bitmap;
                swap_bitmap = null;
                if (!this.m_square_bitmap_plus.StretchRegion(2, 25, 25, 25))
                {
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    this.m_square_bitmap_plus.Dispose();
                    this.m_square_bitmap_plus = null;
                    return false;
                }
                if (!this.m_square_bitmap_plus.XorWith(held_bitmap))
                {
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    this.m_square_bitmap_plus.Dispose();
                    this.m_square_bitmap_plus = null;
                    return false;
                }
                held_bitmap.Dispose();
                held_bitmap = null;
            }
            // Slot 5 is built only when images, ending_image and work_image all have no slot-5
            // entry. Otherwise slot 5 is cleared and the call fails.
            if (images[5] == null && ending_image[5] == null && work_image[5] == null)
            {
                images[5] = this.m_square_bitmap_refb.Desaturate(11u);
                // Each Desaturate into images[5] is checked with HasSlot(5).
                if (!this.HasSlot(5))
                {
                    return false;
                }
                // Like the plus overlay, slot 5 uses frame data.Extent + 2, but with third
                // argument 2.
                if (!images[5].PresentFrameLocked(2, data.Extent + 2, 2, false))
                {
                    this.ClearSlot(5);
                    return false;
                }
                if (!images[5].FadeFull())
                {
                    this.ClearSlot(5);
                    return false;
                }
                held_bitmap = images[5];
                images[5] = null;
                images[5] = images[4].Desaturate(11u);
                if (!this.HasSlot(5))
                {
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                if (!images[5].PresentFrameLocked(0, data.Extent + 2, 2, false))
                {
                    this.ClearSlot(5);
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                // CompositeLayer keeps the source-part frame before any fading. OnRefreshed
                // empties it at index 5 or below, so it must be null here. Every later failure
                // disposes it, so a retry can set it again.
                if (this.CompositeLayer != null)
                    throw new InvalidStateException();
                this.CompositeLayer = images[5];
                images[5] = this.CompositeLayer.Desaturate(11u);
                if (!this.HasSlot(5))
                {
                    this.CompositeLayer.Dispose();
                    this.CompositeLayer = null;
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                if (!images[5].FadeFull())
                {
                    this.ClearSlot(5);
                    this.CompositeLayer.Dispose();
                    this.CompositeLayer = null;
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                if (!images[5].XorWith(held_bitmap))
                {
                    this.ClearSlot(5);
                    this.CompositeLayer.Dispose();
                    this.CompositeLayer = null;
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                held_bitmap.Dispose();
                held_bitmap = null;
                held_bitmap = images[5];
                images[5] = null;
                images[5] = held_bitmap.Desaturate(11u);
                if (!this.HasSlot(5))
                {
                    this.CompositeLayer.Dispose();
                    this.CompositeLayer = null;
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                if (!SlotImages[5].ShiftRegion(2, 250, 250, 250))
                {
                    this.ClearSlot(5);
                    this.CompositeLayer.Dispose();
                    this.CompositeLayer = null;
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                if (!images[5].Fill(32))
                {
                    this.ClearSlot(5);
                    this.CompositeLayer.Dispose();
                    this.CompositeLayer = null;
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                // Same swap as in the overlays: after it, images[5] holds the XOR result to be
                // stretched, and held_bitmap holds the shifted, filled buffer.
                swap_bitmap = images[5];
                images[5] = held_bitmap;
                held_bitmap = swap_bitmap;
                swap_bitmap = null;
                if (!SlotImages[5].StretchRegion(2, 25, 25, 25))
                {
                    this.ClearSlot(5);
                    this.CompositeLayer.Dispose();
                    this.CompositeLayer = null;
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                if (!images[5].XorWith(held_bitmap))
                {
                    this.ClearSlot(5);
                    this.CompositeLayer.Dispose();
                    this.CompositeLayer = null;
                    held_bitmap.Dispose();
                    held_bitmap = null;
                    return false;
                }
                held_bitmap.Dispose();
                held_bitmap = null;
                // source_bitmap keeps the XOR result. images[5] gets a new buffer that merges the
                // minus overlay, the plus overlay and source_bitmap.
                source_bitmap = images[5];
                images[5] = source_bitmap.Desaturate(11u);
                if (!this.HasSlot(5))
                {
                    this.CompositeLayer.Dispose();
                    this.CompositeLayer = null;
                    source_bitmap.Dispose();
                    source_bitmap = null;
                    return false;
                }
                if (!images[5].MergeFromThree(this.m_square_bitmap_minus, 1u, this.m_square_bitmap_plus, 5u, true, 160u, source_bitmap, 1u))
                {
                    this.ClearSlot(5);
                    this.CompositeLayer.Dispose();
                    this.CompositeLayer = null;
                    source_bitmap.Dispose();
                    source_bitmap = null;
                    return false;
                }
                source_bitmap.Dispose();
                source_bitmap = null;
                // Finishes slot 5 from the merged buffer using the request's zoom, popup and
                // parent geometry, and uses the operation's IsTransparent.
                if (!this.CreateSlotFromSource(5, request_id, zoom_level, zoom_level_correction, popup_menu_id, data.IsTransparent, borders_painting_state, extra_state, parent_x, parent_y, parent_width, parent_height))
                {
                    return false;
                }
            }
            else
            {
                this.ClearSlot(5);
                return false;
            }
        }
        else
        {
            // Here the flag is true only when work_image had no slot-5 entry before ComputeSlot
            // ran. On the rebuild path it stays false.
            scene_preview_ready = false;
            if (work_image[5] == null)
            {
                scene_preview_ready = true;
            }
            if (!this.ComputeSlot(5, request_id, zoom_level, data.IsTransparent, borders_painting_state, extra_state, parent_x, parent_y, parent_width, parent_height))
            {
                return false;
            }
        }
        // Runs on both successful paths before the target check, so slot 5 is recorded even when
        // processing stops there.
        this.RecordSlotOrder(item_list_index, 5, scene_preview_ready);
        // Stops at slot 5 when it is the target. Otherwise the subclass handles the remaining
        // layers.
        if (target_index == 5)
        {
            return true;
        }
        return this.ProcessRemainingLayers(data.Payload, images, target_index, item_list_index, work_image, ending_image, request_id, zoom_level, zoom_level_correction, popup_menu_id, parent_x, parent_y, parent_width, parent_height, borders_painting, borders_painting_state, extra_state);
    }
}
