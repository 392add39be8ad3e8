/*
 * Builds a chain of five image layers in slots 6 to 10, each derived from earlier slots, along
 * with the widget group that tunes each one. Widget handlers call RefreshFrom or ProcessSlot with
 * the slot they affect. CreateStateObject then copies the widget values into a SketchEffectState,
 * which ProcessRemainingLayers reads while it reuses the slots before count and rebuilds the rest
 * up to invkid. ApplyRequest pushes the thumbnails and preview cached during that pass into the
 * widgets, and OnLayersReleased drops those caches once earlier layers are released. The profile
 * buffer allocated in the constructor is shared between the slot 7 build and the gray-correction
 * widget.
 */
using System.Drawing;
using System.Windows.Forms;

internal sealed class SketchEffectController : LayerBuilder
{
    /// <summary>
    /// Carries the widget settings from CreateStateObject to ProcessRemainingLayers. When Skip,
    /// Cancelled or Abort is set, only the five flags are filled, so GrayLevel keeps its default of
    /// 255 and every other value stays zero.
    /// </summary>
    internal class SketchEffectState
    {
        /// <summary>
        /// Count of leading columns of slot 4 shown by the comparator; ProcessRemainingLayers hands
        /// it to LinkSurfacesWithKey when building slot 10.
        /// </summary>
        internal uint ColumnCount;

        /// <summary>
        /// Selected enhancement tile index. 0 makes slot 9 share slot 8's image, and any n above 0
        /// draws slot 9 with variant n - 1, so n = 3 uses variant 2.
        /// </summary>
        internal int EnhancementState;

        /// <summary>
        /// Transparency slider value, 0 to 1024, used by ComposeUnder when slot 7 is put under slot
        /// 6.
        /// </summary>
        internal uint Transparency;

        /// <summary>
        /// Active slot of the creation widget; a value of 1 or more also runs Fade on slot 7.
        /// </summary>
        internal int CreationState;

        internal bool Preview;

        internal bool Cancelled;

        internal bool Skip;

        internal bool Abort;

        internal bool Refresh;

        /// <summary>
        /// Brightness slider value in 0..8190. 4095 makes slot 8 share slot 7's image instead of
        /// running TileRegion.
        /// </summary>
        internal int GrayLevel = 255;

        public SketchEffectState()
        {
        }
    }

    private const int CreationGroupOffset = 0;
    private const int TransparencyGroupOffset = 1;
    private const int BrightnessGroupOffset = 2;
    private const int EnhancementGroupOffset = 3;
    private const int ComparatorGroupOffset = 4;
    private const int GroupCount = (CreationGroupOffset + 4);

    private const int FirstSourceFlagOffset = 11;

    // Set while the brightness widgets are being reset
    private bool brightnessUpdating;

    // Widget for brightness correction
    private GrayCorrectionControl grayCorrection;

    // Label for brightness correction
    private TextLabel grayLabel;

    // Slider for brightness correction
    private ScrollPanel graySlider;

    /// <summary>
    /// Pooled block requested with a size of 1024 and assigned only in the constructor; its base
    /// address becomes profileData.
    /// </summary>
    private PooledBlock profileBlock;

    // Pixels held in 'profileBlock'
    private unsafe uint* profileData = null;

    // Preview of the drama-enhanced image
    private PixelBuffer previewImage;

    // Before-and-after comparator preview
    private CheckControl comparatorPreview;

    // Previews of the drama enhancements
    private PixelBuffer[] enhancementPreviews = new PixelBuffer[12];

    // Widget for drama enhancement
    private CarbonControl enhancementControl;

    // Previews of the sketch creation
    private PixelBuffer[] creationPreviews = new PixelBuffer[2];

    // Widget for sketch creation
    private CreationControl creationControl;

    // Label for the comparator
    private TextLabel columnsLabel;

    // Slider for the comparator
    private ScrollPanel columnsSlider;

    // Set while the mask widgets are being reset
    private bool maskUpdating;

    // Set while the comparator widgets are being reset
    private bool columnsUpdating;

    // Set while the creation widgets are being reset
    private bool creationUpdating;

    // Set while the enhancement widgets are being reset
    private bool enhancementUpdating;

    // Label for the source's transparency
    private TextLabel transparencyLabel;

    // Slider for the source's transparency
    private ScrollPanel transparencySlider;

    /// <summary>
    /// Created in the constructor; this class uses it only to obtain the window icon.
    /// </summary>
    private Workspace workspace;

    /// <summary>
    /// Sets the window icon, then allocates the profile block. It throws InvalidStateException when
    /// the allocator returns null, so profileData is only taken from a block that exists.
    /// </summary>
    public SketchEffectController()
    {
        workspace = new Workspace();
        this.ApplyWindowIcon(workspace.cm());

        profileBlock = BlockAllocator.AllocateStandardBytes(1024, false);
        if ((object)profileBlock == null)
            throw new InvalidStateException();

        // The pointer conversion needs an unsafe context. profileData then addresses the block's
        // memory as 32-bit values, which is the form passed to LoadLevels and ClearRegion.
        unsafe {
            this.profileData = (uint*)profileBlock.baseAddress;
        }

    }

    // Group of widgets for the mask image
    private InfoPanel CreateMaskGroup()
    {
        InfoPanel groupwidget;
        groupwidget = null;

        string title = "Mask - extracted from sketch";

        // Unlike the other four groups, which use flags 262158 and four handlers, this one uses
        // flags 12 with only reset and apply handlers and adds no child widgets.
        int flags = 12;

        TextButton.SimpleClickHandler[] buttons
            = new TextButton.SimpleClickHandler[2];
        // Reset comes before apply, as in the other groups, where the same two follow two
        // NoOpHandler entries.
        buttons[0] = new TextButton.SimpleClickHandler(this.ResetMask);
        buttons[1] = new TextButton.SimpleClickHandler(this.OnMaskApply);

        groupwidget = new InfoPanel(
                title,
                (uint)flags,
                buttons,
                true,
                false,
                false,
                1,
                true,
                true,
                false,
                false,
                new CollapsiblePanel.ActivatedHandler(this.OnMaskGroupActivated),
                (CollapsiblePanel.DeactivatedHandler)null,
                true,
                true);

        // The other groups pass the bottom of their last widget plus LayoutMarginE; with no
        // widgets, this one passes the margin alone.
        groupwidget.SetTop(AppEnvironment.LayoutMarginE);

        groupwidget.Render();

        return groupwidget;
    }

    /// <summary>
    /// When the group opens and slot 0 holds a source, this polls slot 6's container for a capture.
    /// It does so only if the container is interactive, QueryCapture reports true and no request is
    /// running. The panel change is reported in every case, with false as the second argument. The
    /// creation, brightness, enhancement and comparator groups repeat this check for slots 7, 8, 9
    /// and 10.
    /// </summary>
    private void OnMaskGroupActivated(CollapsiblePanel panel)
    {
        if (SlotImages[0] != null) {
            if (SlotContainers[6].IsInteractive()) {
                if (SlotContainers[6].QueryCapture()) {
                    if (CurrentRequest == null) {
                        SlotContainers[6].PollCapture();
                    }
                }
            }
        }

        this.NotifySlotChanged(panel, false);
        return;
    }

    /// <summary>
    /// Processes slot 6 when the apply button is pressed, unless maskUpdating is set.
    /// </summary>
    private void OnMaskApply()
    {
        if (!this.maskUpdating) {
            ProcessSlot(6);
        }
        return;
    }

    /// <summary>
    /// There are no widgets to restore here. It raises SuspendDepth, toggles maskUpdating and
    /// lowers SuspendDepth again. It then rebuilds from slot 6, refreshes the slot views from 6 on,
    /// and polls slot 6's container if it is interactive.
    /// </summary>
    private void ResetMask()
    {
        SuspendDepth += 1;

        this.maskUpdating = true;

        this.maskUpdating = false;

        SuspendDepth -= 1;

        // Issued after SuspendDepth is back at its value from before the reset, the same order
        // every reset in this class follows.
        this.RefreshFrom(6);

        this.RefreshSlotsFrom(6);

        if (SlotContainers[6].IsInteractive()) {
            SlotContainers[6].PollCapture();
        }

        return;
    }

    /// <summary>
    /// Same activation check as the mask group, for slot 7.
    /// </summary>
    private void OnCreationGroupActivated(CollapsiblePanel panel)
    {
        if (SlotImages[0] != null) {
            if (SlotContainers[7].IsInteractive()) {
                if (SlotContainers[7].QueryCapture()) {
                    if (CurrentRequest == null) {
                        SlotContainers[7].PollCapture();
                    }
                }
            }
        }

        this.NotifySlotChanged(panel, false);
        return;
    }

    /// <summary>
    /// Both ColumnScrollEnabled branches do the same thing: slot 7 is rebuilt on each scroll event
    /// except when IsAtEnd reports true.
    /// </summary>
    private void OnTransparencyScrolled(
        object sender,
        ScrollEventArgs e)
    {
        if (ColumnScrollEnabled == true) {
            if (!transparencySlider.IsAtEnd()) {
                RefreshFrom(7);
            }
        } else {
            if (!transparencySlider.IsAtEnd()) {
                RefreshFrom(7);
            }
        }
        // The label is updated in every case, with the value padded to three characters, so 64
        // shows as " 64" and 1024 keeps all four digits.
        transparencyLabel.SetText("Transparency of the source image in what regards the mask : " + this.transparencySlider.GetCurrentValue().ToString().PadLeft(3, ' '));

        return;
    }

    /// <summary>
    /// Restores creation slot 1 and transparency 128, the values CreateCreationGroup starts with,
    /// then rebuilds from slot 7 and refreshes its views.
    /// </summary>
    private void ResetCreation()
    {
        SuspendDepth += 1;

        // While this flag is set, OnCreationApply ignores the apply button.
        this.creationUpdating = true;

        this.creationControl.SetActiveSlot(1);

        transparencyLabel.SetText("Transparency : 128");

        // 128 matches the starting value given to the transparency slider in CreateCreationGroup.
        this.transparencySlider.SetValue(128);

        this.creationUpdating = false;

        SuspendDepth -= 1;

        // The rebuild and view refresh come after both widgets are set back, so they see slot 1
        // and transparency 128.
        this.RefreshFrom(7);

        this.RefreshSlotsFrom(7);

        if (SlotContainers[7].IsInteractive()) {
            SlotContainers[7].PollCapture();
        }

        return;
    }

    /// <summary>
    /// Same activation check as the mask group, for slot 10.
    /// </summary>
    private void OnComparatorGroupActivated(CollapsiblePanel panel)
    {
        if (SlotImages[0] != null) {
            if (SlotContainers[10].IsInteractive()) {
                if (SlotContainers[10].QueryCapture()) {
                    if (CurrentRequest == null) {
                        SlotContainers[10].PollCapture();
                    }
                }
            }
        }

        this.NotifySlotChanged(panel, false);
        return;
    }

    /// <summary>
    /// Processes slot 10 when the apply button is pressed, unless columnsUpdating is set, as it is
    /// while ResetComparator or CreateStateObject resize the slider.
    /// </summary>
    private void OnComparatorApply()
    {
        if (!this.columnsUpdating) {
            ProcessSlot(10);
        }
        return;
    }

    /// <summary>
    /// Sizes the column slider from slot 4's width: a width of 801 gives a maximum of 800 and a
    /// value of 400. Without a slot 4 image, the maximum becomes 0 and the label shows 0, while the
    /// slider value itself is left as it was.
    /// </summary>
    private void ResetComparator()
    {
        SuspendDepth += 1;

        this.columnsUpdating = true;

        if (SlotImages[4] != null) {
            columnsSlider.SetMaxOffset(SlotImages[4].GetOriginX() - 1);
            columnsSlider.SetValue((SlotImages[4].GetOriginX() - 1) >> 1);

            columnsLabel.SetText((string)("Count of first-image's columns to show : " + columnsSlider.GetCurrentValue().ToString()));
        } else {
            columnsSlider.SetMaxOffset(0);

            columnsLabel.SetText((string)("Count of first-image's columns to show : " + 0));
        }

        columnsUpdating = false;

        SuspendDepth -= 1;
        // Slot 10 is rebuilt with the new split before its container is polled.
        RefreshFrom(10);
        RefreshSlotsFrom(10);

        if (SlotContainers[10].IsInteractive()) {
            SlotContainers[10].PollCapture();
        }

        return;
    }

    // Group of widgets for the before-and-after comparator
    private InfoPanel CreateComparatorGroup()
    {
        InfoPanel groupwidget;
        groupwidget = null;

        string title = "Before-and-after images' comparator - options";

        // 262158 is shared with the creation, brightness and enhancement groups, which also take
        // four handlers with two NoOpHandler entries first.
        int flags = 262158;

        TextButton.SimpleClickHandler[] buttons
            = new TextButton.SimpleClickHandler[4];
        buttons[0] = new TextButton.SimpleClickHandler(this.NoOpHandler);
        buttons[1] = new TextButton.SimpleClickHandler(this.NoOpHandler);
        buttons[2] = new TextButton.SimpleClickHandler(ResetComparator);
        buttons[3] = new TextButton.SimpleClickHandler(OnComparatorApply);


        groupwidget = new InfoPanel(
                title,
                (uint)flags,
                buttons,
                true,
                false,
                false,
                1,
                true,
                true,
                false,
                false,
                new CollapsiblePanel.ActivatedHandler(this.OnComparatorGroupActivated),
                (CollapsiblePanel.DeactivatedHandler)null,
                true,
                true);

        // The preview area is LayoutMarginF by LayoutMarginG. Above these same bounds,
        // ProcessRemainingLayers passes slot 9 through Solarize to build previewImage.
        comparatorPreview = CheckControl.CreateWithVisibility(groupwidget,
                0u,
                new System.Drawing.Point(0, 0),
                new System.Drawing.Size(AppEnvironment.LayoutMarginF, AppEnvironment.LayoutMarginG),
                null,
                true,
                true);

        // Placed below the preview, using the preview's height and position plus LayoutMarginB.
        columnsLabel = TextLabel.CreateWithEnabled(groupwidget,
                "Count of first-image's columns to show : 0",
                new System.Drawing.Point(
                        AppEnvironment.LayoutBandZ,
                        comparatorPreview.Height() + comparatorPreview.Location().Y + AppEnvironment.LayoutMarginB),
                 true,
                new System.Drawing.Size(AppEnvironment.LayoutBandU, 0),
                 true);

        // Shares the label's Y so both sit on one row. The range starts at 0 and is widened later:
        // ResetComparator and CreateStateObject set the maximum from an image width minus 1, and
        // OnLayersReleased sets it back to 0.
        columnsSlider = ScrollPanel.CreateWithAdd(groupwidget,
                new System.Drawing.Point(
                        AppEnvironment.LayoutMarginA,
                        columnsLabel.Location().Y),
                 AppEnvironment.LayoutBandV,
                 0,
                 0,
                 1,
                 20,
                 0,
                 true);

        columnsSlider.AddScrollListener(new ScrollPanel.ScrollCallback(this.OnColumnsScrolled));

        // Passes the bottom of the label plus LayoutMarginE, measured after every widget of the
        // group is placed.
        groupwidget.SetTop(columnsLabel.Location().Y + columnsLabel.Height() + AppEnvironment.LayoutMarginE);

        groupwidget.Render();

        return groupwidget;
    }

    /// <summary>
    /// With ColumnScrollEnabled, the preview's divider follows each scroll event at once, provided
    /// the preview already holds an image. In both branches slot 10 is rebuilt unless IsAtEnd
    /// reports true, and the label is updated every time.
    /// </summary>
    private void OnColumnsScrolled(
                    object sender,
                    ScrollEventArgs e)
    {
        if (ColumnScrollEnabled == true) {
          if (comparatorPreview.HasImage() == true) {
            comparatorPreview.SetCurrentUnit(columnsSlider.GetCurrentValue());
          }
          if (!columnsSlider.IsAtEnd()) {
            RefreshFrom(10);
          }
        } else {
          if (!columnsSlider.IsAtEnd()) {
            RefreshFrom(10);
          }
        }

        columnsLabel.SetText((string)("Count of first-image's columns to show :  " + columnsSlider.GetCurrentValue().ToString()));
        return;
    }

    /// <summary>
    /// Processes slot 7 when the apply button is pressed, unless ResetCreation is under way.
    /// </summary>
    private void OnCreationApply()
    {
        if (!this.creationUpdating) {
            ProcessSlot(7);
        }
        return;
    }

    /// <summary>
    /// Processes slot 9, the slot this group drives, unless ResetEnhancement is under way.
    /// </summary>
    private void OnEnhancementApply()
    {
        if (!this.enhancementUpdating) {
            ProcessSlot(9);
        }
        return;
    }

    /// <summary>
    /// Selects index 1, as CreateEnhancementGroup does, then rebuilds from slot 9 and refreshes its
    /// views.
    /// </summary>
    private void ResetEnhancement()
    {
        SuspendDepth += 1;

        this.enhancementUpdating = true;

        enhancementControl.SetIndex(1);

        enhancementUpdating = false;

        SuspendDepth -= 1;

        this.RefreshFrom(9);

        this.RefreshSlotsFrom(9);

        if (SlotContainers[9].IsInteractive()) {
            SlotContainers[9].PollCapture();
        }

        return;
    }

    /// <summary>
    /// Same activation check as the mask group, for slot 9.
    /// </summary>
    private void OnEnhancementGroupActivated(CollapsiblePanel panel)
    {
        if (SlotImages[0] != null) {
            if (SlotContainers[9].IsInteractive()) {
                if (SlotContainers[9].QueryCapture()) {
                    if (CurrentRequest == null) {
                        SlotContainers[9].PollCapture();
                    }
                }
            }
        }

        this.NotifySlotChanged(panel, false);
        return;
    }

    /// <summary>
    /// Any change of the selected tile rebuilds from slot 9, the only step of
    /// ProcessRemainingLayers that reads EnhancementState.
    /// </summary>
    private void OnEnhancementChanged(CarbonControl control)
    {
        RefreshFrom(9);
        return;
    }

    // Group of widgets for the drama enhancements of a carbon sketch
    private InfoPanel CreateEnhancementGroup()
    {
        InfoPanel groupwidget = null;

        string title = "Carbon sketch - drama-enhancements options";

        int flags = 262158;

        TextButton.SimpleClickHandler[] buttons
            = new TextButton.SimpleClickHandler[4];
        buttons[0] = new TextButton.SimpleClickHandler(this.NoOpHandler);
        buttons[1] = new TextButton.SimpleClickHandler(this.NoOpHandler);
        buttons[2] = new TextButton.SimpleClickHandler(this.ResetEnhancement);
        buttons[3] = new TextButton.SimpleClickHandler(this.OnEnhancementApply);

        groupwidget = new InfoPanel(
                title,
                (uint)flags,
                buttons,
                true,
                false,
                false,
                1,
                true,
                true,
                false,
                false,
                new CollapsiblePanel.ActivatedHandler(this.OnEnhancementGroupActivated),
                (CollapsiblePanel.DeactivatedHandler)null,
                true,
                true);

        // Sized LayoutMetric11 by LayoutBandK, the same sizes handed to TryDispatchTenRefsSwitched
        // when the tiles for this widget are made from slot 8.
        this.enhancementControl
            = CarbonControl.CreateOptioned(
                groupwidget,
                0u,
                new System.Drawing.Point(0, 0),
                new System.Drawing.Size(AppEnvironment.LayoutMetric11, AppEnvironment.LayoutBandK),
                new CarbonControl.CarbonChangedHandler(this.OnEnhancementChanged),
                true,
                true);

        // Index 1 is the starting selection, and ResetEnhancement returns to it.
        enhancementControl.SetIndex(1);

        groupwidget.SetTop(enhancementControl.Location().Y + enhancementControl.Height());

        groupwidget.Render();

        return groupwidget;
    }

    /// <summary>
    /// With ColumnScrollEnabled, the value goes to the correction widget on every event, and slot 8
    /// is rebuilt unless IsAtEnd reports true. Otherwise both happen only when IsAtEnd is false.
    /// </summary>
    private void OnGrayScrolled(
                object sender,
                ScrollEventArgs e)
    {
        if (ColumnScrollEnabled == true) {
            UpdateGrayCorrection();
            if (!graySlider.IsAtEnd()) {
                RefreshFrom(8);
            }
        } else {
            if (!graySlider.IsAtEnd()) {
                UpdateGrayCorrection();
                RefreshFrom(8);
            }
        }

        // 4095 is the neutral middle of 0..8190. A value of 3000 shows as darkening by 1095 and
        // 5000 as brightening by 905, so the label covers 4095 either way.
        if (graySlider.GetCurrentValue() == 4095) {
            grayLabel.SetText((string)"Maintain for gray  : 0");
        } else {
            if (graySlider.GetCurrentValue() < 4095) {
                grayLabel.SetText((string)("Darkening for gray  : " + (4095 - graySlider.GetCurrentValue())));
            } else if (graySlider.GetCurrentValue() > 4095) {
                grayLabel.SetText((string)("Brightening for gray  : " + (graySlider.GetCurrentValue() - 4095)));
            }
        }
        return;
    }

    /// <summary>
    /// Processes slot 8 when the apply button is pressed, unless brightnessUpdating is set.
    /// </summary>
    private void OnBrightnessApply()
    {
        if (!this.brightnessUpdating) {
            ProcessSlot(8);
        }
        return;
    }

    /// <summary>
    /// Pushes the slider value into the correction widget. Skipped during a reset, when there is no
    /// source, or when the widget's IsEmpty() reports true.
    /// </summary>
    private void UpdateGrayCorrection()
    {
        if (!this.brightnessUpdating) {
            if (SlotImages[0] != null) {
                if (!this.grayCorrection.IsEmpty()) {
                    // Receives the raw slider value in 0..8190, not the signed offset shown in the
                    // label.
                    grayCorrection.RotateLevelRows(graySlider.GetCurrentValue());
                }
            }
        }
        return;
    }

    /// <summary>
    /// Same activation check as the mask group, for slot 8.
    /// </summary>
    private void OnBrightnessGroupActivated(CollapsiblePanel panel)
    {
        if (SlotImages[0] != null) {
            if (SlotContainers[8].IsInteractive()) {
                if (SlotContainers[8].QueryCapture()) {
                    if (CurrentRequest == null) {
                        SlotContainers[8].PollCapture();
                    }
                }
            }
        }

        this.NotifySlotChanged(panel, false);
        return;
    }

    /// <summary>
    /// Puts the slider back at the neutral 4095 and rebuilds from slot 8. It then pushes the value
    /// to the correction widget and refreshes the views.
    /// </summary>
    private void ResetBrightness()
    {
        SuspendDepth += 1;

        this.brightnessUpdating = true;

        graySlider.SetValue(4095);

        grayLabel.SetText((string)"Maintain for gray : 0");

        this.brightnessUpdating = false;

        SuspendDepth -= 1;

        this.RefreshFrom(8);

        // Called only after brightnessUpdating is cleared, because UpdateGrayCorrection does
        // nothing while that flag is set.
        UpdateGrayCorrection();

        this.RefreshSlotsFrom(8);

        if (SlotContainers[8].IsInteractive()) {
            SlotContainers[8].PollCapture();
        }

        return;
    }

    // Group of widgets for the brightness correction of a carbon sketch
    private InfoPanel CreateBrightnessGroup()
    {
        InfoPanel groupwidget = null;

        string title = "Carbon-sketch - brighteness-correction options";

        int flags = 262158;

        TextButton.SimpleClickHandler[] buttons
            = new TextButton.SimpleClickHandler[4];
        buttons[0] = new TextButton.SimpleClickHandler(this.NoOpHandler);
        buttons[1] = new TextButton.SimpleClickHandler(this.NoOpHandler);
        buttons[2] = new TextButton.SimpleClickHandler(this.ResetBrightness);
        buttons[3] = new TextButton.SimpleClickHandler(this.OnBrightnessApply);

        groupwidget = new InfoPanel(
                        title,
                        (uint)flags,
                        buttons,
                        true,
                        false,
                        false,
                        1,
                        true,
                        true,
                        false,
                        false,
                        new CollapsiblePanel.ActivatedHandler(this.OnBrightnessGroupActivated),
                        (CollapsiblePanel.DeactivatedHandler)null,
                        true,
                        true);

        // Created before the label so the label can be placed below it from its position and
        // height.
        grayCorrection = GrayCorrectionControl.Create(groupwidget,
                    0u,
                    new System.Drawing.Point(0, 0),
                    new System.Drawing.Size(AppEnvironment.LayoutMarginJ, AppEnvironment.LayoutMarginI),
                    true,
                    true);

            grayLabel = TextLabel.CreateWithEnabled(groupwidget,
                    "Maintain for gray : 0",
                    new System.Drawing.Point(
                            AppEnvironment.LayoutBandZ,
                            grayCorrection.Location().Y + grayCorrection.Height() + AppEnvironment.LayoutMarginC),
                    true,
                    new System.Drawing.Size(AppEnvironment.LayoutBandU, 0),
                    true);

        // Range 0 to 8190 with 4095 as the starting value, the midpoint that OnGrayScrolled and
        // ProcessRemainingLayers treat as no correction.
        this.graySlider = ScrollPanel.CreateWithAdd(groupwidget,
                    new System.Drawing.Point(
                            AppEnvironment.LayoutMarginA,
                            grayLabel.Location().Y),
                    AppEnvironment.LayoutBandV,
                    0,
                    8190,
                    1,
                    50,
                     4095,
                     true);

        graySlider.AddScrollListener(new ScrollPanel.ScrollCallback(OnGrayScrolled));

        groupwidget.SetTop(grayLabel.Location().Y + grayLabel.Height() + AppEnvironment.LayoutMarginE);

        groupwidget.Render();

        return groupwidget;
    }

    /// <summary>
    /// Changing the creation slot rebuilds from slot 7, whose build reads CreationState.
    /// </summary>
    private void OnCreationChanged(CreationControl control)
    {
        this.RefreshFrom(7);
        return;
    }

    // Group of widgets for the creation of a carbon-sketch image
    private InfoPanel CreateCreationGroup()
    {
        InfoPanel groupwidget = null;

        string title = "Carbon-sketch - creation options";

        int flags = 262158;

        TextButton.SimpleClickHandler[] buttons
            = new TextButton.SimpleClickHandler[4];
        buttons[0] = new TextButton.SimpleClickHandler(this.NoOpHandler);
        buttons[1] = new TextButton.SimpleClickHandler(this.NoOpHandler);
        buttons[2] = new TextButton.SimpleClickHandler(ResetCreation);
        buttons[3] = new TextButton.SimpleClickHandler(this.OnCreationApply);

        groupwidget = new InfoPanel(
                        title,
                        (uint)flags,
                        buttons,
                        true,
                        false,
                        false,
                        1,
                        true,
                        true,
                        false,
                        false,
                        new CollapsiblePanel.ActivatedHandler(this.OnCreationGroupActivated),
                        (CollapsiblePanel.DeactivatedHandler)null,
                        true,
                        true);

        // Sized LayoutMetric12 by LayoutMetric19, the sizes passed to TryDispatchSixRefs when the
        // two creation previews are built from slot 4.
        creationControl = CreationControl.CreateWithOptions(groupwidget,
                0u,
                new System.Drawing.Point(0, 0),
                new System.Drawing.Size(AppEnvironment.LayoutMetric12, AppEnvironment.LayoutMetric19),
                new CreationControl.CreationChangedHandler(OnCreationChanged),
                true,
                true);

        // Slot 1 is the starting selection and the one ResetCreation returns to; any slot of 1 or
        // more makes slot 7 run Fade.
        creationControl.SetActiveSlot(1);

            transparencyLabel = TextLabel.CreateInternal(groupwidget,
                    "Transparency of the source image in what regards the mask : 128",
                    new System.Drawing.Point(
                            AppEnvironment.LayoutBandZ,
                            creationControl.Height() + creationControl.Location().Y + AppEnvironment.LayoutMarginC),
                    true,
                    new System.Drawing.Size(AppEnvironment.LayoutBandU, 0),
                    true,
                    true);

        // Starts at 128 in a 0..1024 range; its value becomes SketchEffectState.Transparency.
        transparencySlider = ScrollPanel.CreateWithAnd(groupwidget,
                new System.Drawing.Point(
                        AppEnvironment.LayoutMarginA,
                        transparencyLabel.Location().Y),
                AppEnvironment.LayoutBandV,
                0,
                1024,
                1,
                20,
                128,
                true,
                true);

        transparencySlider.AddScrollListener(new ScrollPanel.ScrollCallback(this.OnTransparencyScrolled));

        groupwidget.SetTop(transparencyLabel.Location().Y + transparencyLabel.Height() + AppEnvironment.LayoutMarginE);

        groupwidget.Render();

        return groupwidget;
    }

    // Releases the cached previews from the given layer on
    protected sealed override void OnLayersReleased(int slot)
    {
    // The column range is reset to 0 when slot 4 or an earlier slot is released. The next
    // CreateStateObject for slot 10 or later then sees the 0 and sizes the range again from the
    // width.
    if (slot <= 4) {
        columnsUpdating = true;

        columnsSlider.SetMaxOffset(0);

        columnsUpdating = false; }

    if (slot <= 5) {
        // Disposed and nulled so the next build of slot 7 finds creationPreviews[0] null and makes
        // both previews again.
        for (int py = 0; py < 2; ++py) {
            if (creationPreviews[py] != null) {
                creationPreviews[py].Dispose();
                creationPreviews[py] = null;
}   }

        // The creation widget's images are cleared for any released slot up to 5.
        creationControl.ApplyImages(null); }

    if (slot < 8) {
        // Released slots below 8 reset the correction widget. Its levels are loaded from the
        // profile buffer that slot 7's build passes to ClearRegion.
        grayCorrection.ChannelMath(); }

    if (slot < 9) {
        // All twelve tiles must be nulled. The slot 8 build remakes them only when tile 0 is null,
        // and it throws InvalidStateException if any of tiles 1 to 11 is still set.
        for (int ge = 0; ge < 12; ++ge) {
            if (enhancementPreviews[ge] != null) {
                enhancementPreviews[ge].Dispose();
                enhancementPreviews[ge] = null;
}   }

        enhancementControl.ReplaceTiles(null); }

    if (slot < 10) {
        // Any released slot below 10 clears the comparator image, which is made from slot 9.
        comparatorPreview.SetImageInternal(null, 0u, 0); }

    return; }

    /// <summary>
    /// Returns an empty array, so this override supplies no panels.
    /// </summary>
    protected sealed override InfoPanel[] GetScreenWidth()
    {
    InfoPanel[] groupwidgets = new InfoPanel[0];



    return groupwidgets; }

    /// <summary>
    /// Returns an empty array of strings.
    /// </summary>
    protected sealed override string[] MinimizeWindow()
    {
    string[] mes = new string[0];

    return mes; }

    // Builds all the widget groups shown for the solution
    protected sealed override InfoPanel[] EnterFullScreen()
    {
            // Five groups in the order of slots 6 to 10, the same order GetExtraCaptions uses.
            InfoPanel[] groupwidgets = new InfoPanel[5];

            int i = 0;

            groupwidgets[i++] = CreateMaskGroup();

            groupwidgets[i++] = CreateCreationGroup();
            groupwidgets[i++] = CreateBrightnessGroup();
            groupwidgets[i++] = CreateEnhancementGroup();

            groupwidgets[i++] = CreateComparatorGroup();

            return groupwidgets;
    }

    protected sealed override int[] GetExtraIndices()
    {
    // Entries 5 to 8 are the slots that layers 6 to 9 are built from in ProcessRemainingLayers.
    // The comparator, which combines slots 4 and 9, has -1.
    return new int[]{5,
                     6,
                     7,
                     8,
                     -1};
    }

    // Captions of the produced layers
    protected sealed override string[] GetExtraCaptions()
    {
    // Five captions, one per layer in slots 6 to 10, in the order EnterFullScreen builds the
    // groups.
    string[] captions = new string[5];

            captions[0] = "Mask - image extracted from sketch";
            captions[1] = "Carbon-sketch - created image";
            captions[2] = "Carbon-sketch - gamma corrected image";
            captions[3] = "Carbon-sketch - drama-enhanced image";
            captions[4] = "Before-and-after images' comparator - options";

    return captions;
    }

    // Captures the widgets' current settings
    protected sealed override object CreateStateObject(
                                            int width,
                                            int index,
                                            bool invoked,
                                            int slot,
                                            bool preview,
                                            bool cancelled,
                                            bool skip,
                                            bool refresh,
                                            bool abort)
    {
        SketchEffectState state = null;
        state = new SketchEffectState();

        // The flags are copied first so that an early return still carries them.
        state.Preview = preview;
        state.Refresh = refresh;
        state.Abort = abort;
        state.Skip = skip;
        state.Cancelled = cancelled;

        // Skip, Cancelled or Abort stops here, before any widget is read.
        if (state.Skip)
            return state;
        if (state.Cancelled)
            return state;
        if (state.Abort)
            return state;

        // Each widget value is read at the moment the request is made, so later slider moves do
        // not change this snapshot.
        state.CreationState = creationControl.GetActiveSlot();

        // The slider range of 0..1024 fits in uint unchanged.
        state.Transparency = (uint)this.transparencySlider.GetCurrentValue();

        state.GrayLevel = graySlider.GetCurrentValue();
        state.EnhancementState = this.enhancementControl.GetCurrentIndex();
        // Read now, but replaced below when the slider has not been sized yet.
        state.ColumnCount = (uint)this.columnsSlider.GetCurrentValue();

        // For a request reaching slot 10 while the column range is still 0, the range is set from
        // width. A width of 640 gives a maximum of 639, a value of 319 and a ColumnCount of 319.
        // Setting columnsUpdating keeps OnComparatorApply quiet during the change.
        if (slot >= 10) {
            if (this.columnsSlider.GetMaxOffset() == 0) {
                this.columnsUpdating = true;

                columnsSlider.SetMaxOffset(width - 1);
                columnsSlider.SetValue((width - 1) >> 1);

                this.columnsUpdating = false;

                state.ColumnCount = (uint)((width - 1) >> 1); } }

        return state; }

    // Updates the widgets' previews once a request is done
    protected sealed override unsafe void ApplyRequest(
                                                       ComparisonFormBase.ProcessingRequest request)
    {
    // Options must be an OperationState whose Payload is a SketchEffectState; any other shape
    // throws InvalidArgumentException.
    if (request == null)
        throw new InvalidArgumentException();
    if (request.Options == null)
        throw new InvalidArgumentException();
    if (!(request.Options is LayerBuilder.OperationState))
        throw new InvalidArgumentException();
    if ((request.Options as LayerBuilder.OperationState).Payload == null)
        throw new InvalidArgumentException();
    if (!((request.Options as LayerBuilder.OperationState).Payload is SketchEffectController.SketchEffectState))
        throw new InvalidArgumentException();

            // Any of OpenFromFile, OpenFromClipboard or SaveToFile set means the widgets are left as
            // they are.
            if (request.OpenFromFile == true)
                return;
            if (request.OpenFromClipboard == true)
                return;
            if (request.SaveToFile == true)
                return;

    // With Succeeded set, previews of slots within FirstSlot..LastSlot are refreshed directly
    // without checking whether the slot image exists.
    if (request.Succeeded == true) {
        // Each pair of tests checks whether the slot lies between FirstSlot and LastSlot. Slot 7
        // shows the creation previews.
        if (request.FirstSlot <= 7)
            if (request.LastSlot >= 7) {
                creationControl.SetImages(creationPreviews); }

        // Slot 8 feeds two widgets. The correction widget reloads from the profile buffer and
        // receives the slider value, and the enhancement widget gets the tiles made while slot 8
        // was processed.
        if (request.FirstSlot <= 8)
                    if (request.LastSlot >= 8) {
                    this.grayCorrection.LoadLevels(this.profileData);

                this.UpdateGrayCorrection(); }

        if (request.FirstSlot <= 8)
            if (request.LastSlot >= 8) {
                enhancementControl.SetTiles(enhancementPreviews); }

        if (request.FirstSlot <= 9)
                    if (request.LastSlot >= 9) {
                    // The comparator gets previewImage with slot 9's width and the current column
                    // count. The reference is then dropped, so the next slot 9 build makes a fresh
                    // preview instead of keeping this one.
                    comparatorPreview.SetImageInternal(previewImage, (uint)SlotImages[9].GetOriginX(), columnsSlider.GetCurrentValue());

                    previewImage = null; }

        return; }

    // Otherwise each slot in FirstSlot..LastSlot either shows its previews or clears its widget
    // when the slot is empty.
    if (request.FirstSlot <= 7) {
        // Without a slot 7 image, the creation widget is cleared instead.
        if (request.LastSlot >= 7) {
            if (SlotImages[7] == null) {
                creationControl.ApplyImages(null); }
            else {
                creationControl.SetImages(creationPreviews); } } }

    if (request.FirstSlot <= 8) {
        if (request.LastSlot >= 8) {
            // Without a slot 8 image, the correction widget gets the same ChannelMath reset that
            // OnLayersReleased uses.
            if (SlotImages[8] == null) {
                grayCorrection.ChannelMath(); }
            else {
                grayCorrection.LoadLevels(this.profileData);

                this.UpdateGrayCorrection(); } } }

    if (request.FirstSlot <= 8) {
        if (request.LastSlot >= 8) {
            // Without a slot 8 image, the tiles are removed from the enhancement widget.
            if (SlotImages[8] == null) {
                enhancementControl.ReplaceTiles(null); }
            else {
                enhancementControl.SetTiles(enhancementPreviews); } } }

    if (request.FirstSlot <= 9) {
        if (request.LastSlot >= 9) {
            // An empty slot 9 clears the comparator. Otherwise previewImage is handed over and
            // dropped, as in the Succeeded branch.
            if (SlotImages[9] == null) {
                comparatorPreview.SetImage(null, (uint)0, 0); }
            else {
                comparatorPreview.SetImageInternal(previewImage, (uint)SlotImages[9].GetOriginX(), columnsSlider.GetCurrentValue());

                previewImage = null; } } }

    return; }

    // Produces the layers from the mask up to the requested one
    protected sealed override unsafe bool ProcessRemainingLayers(
                        object params1,
                        PixelBuffer[] images,
                        int invkid,
                        int count,
                        PixelBuffer[] nb,
                        PixelBuffer[] r1e,
                        int vk,
                        int indwidth,
                        int indheight,
                        int acind,
                        int menustart,
                        int indivx,
                        int indivy,
                        int gen1,
                        bool dbg,
                        int index,
                        int indtoprofile)
    {
    SketchEffectState state = null;
    bool writeneeded = false;

    int foundIndex = 0;

    int menuwidth = 0;
    int menuheight = 0;

    int rargb = 0;

    int argbypixels = 0;
    int ebc = 0;
    int ecd = 0;
    int bed = 0;
    int cbd = 0;
    int dbe = 0;
    int ceb = 0;

    int creationA = 0;
    int creationB = 0;
    int creationC = 0;
    int creationD = 0;

    // params1 must be a SketchEffectState, and vk, indwidth, indheight and acind must each be at
    // least 1. invkid is the last slot to produce and count is the first slot to rebuild, with 0
    // <= count <= invkid.
    if (params1 == null)
        throw new InvalidArgumentException();
    if (!(params1 is SketchEffectState))
        throw new InvalidArgumentException();
    if (vk < 1)
        throw new InvalidArgumentException();
    if (indwidth  < 1)
        throw new InvalidArgumentException();
    if (indheight  < 1)
        throw new InvalidArgumentException();
    if (acind  < 1)
        throw new InvalidArgumentException();
    if ((invkid < 0) || (invkid >= SlotImages.Length))
        throw new InvalidArgumentException();
    if ((count < 0) || (count  > invkid))
        throw new InvalidArgumentException();

    if (SlotImages == null)
        throw new InvalidStateException();
    // nb and r1e are read for each slot below, alongside images.
    if (nb == null)
        throw new InvalidStateException();
    if (r1e == null)
        throw new InvalidStateException();

    // Statement containing the source's actual settings
    state = (SketchEffectState)params1;


    writeneeded = false;

    // Slots from count on are built fresh, while earlier ones go through ComputeSlot. A fresh
    // build needs images, r1e and nb all empty for the slot; otherwise the slot is cleared and the
    // pass fails.
    if (count <= 6) {
        if ((images[6] == null)
            && (r1e[6] == null)
            && (nb[6] == null)) {
            // A blank image of slot 5's size, which QueryIndexFrom fills from slot 5 before
            // FillOps runs.
            images[6]
                = global::PooledBitmap.CreateBlank(
                        11u,
                        images[5].GetOriginX(),
                        images[5].GetOriginY());

            // When HasSlot fails, this returns false without calling ClearSlot, unlike the later
            // failures.
            if (!this.HasSlot(6))
                return false;

            if (!images[6].QueryIndexFrom(images[5], 2, 60, out foundIndex))
                { ClearSlot(6);
                          return false; }

            if (!this.SlotImages[6].FillOps())
                { ClearSlot(6);
                          return false; }

            // CreateSlotFromSource ends every fresh build in this method except the shared-image
            // cases of slots 8 and 9.
            if (!this.CreateSlotFromSource(
                    6,
                    vk,
                    indwidth,
                    indheight,
                    acind,
                    state.Preview,
                    index,
                    indtoprofile,
                    menustart,
                    indivx,
                    indivy,
                    gen1)) {
                return false; } }
        else {
            { ClearSlot(6);
                  return false; } } }
    else {
        writeneeded = false;

        // In the reuse path, writeneeded is true only when nb has no entry for the slot; the fresh
        // path leaves it false.
        if (nb[6] == null)
            writeneeded = true;

        if (!this.ComputeSlot(
                    6,
                    vk,
                    indwidth,
                    state.Preview,
                    index,
                    indtoprofile,
                    menustart,
                    indivx,
                    indivy,
                    gen1)) {
            return false; } }

    // Every slot, fresh or reused, is recorded with count and writeneeded before the next one is
    // started.
    RecordSlotOrder(
        count,
        6,
        writeneeded);

    // Returns as soon as the requested slot is done, leaving later slots untouched.
    if (invkid == 6)
        return true;


    writeneeded = false;

    if (count <= 7) {

        // The two creation previews are made once and kept until OnLayersReleased disposes them.
        if (this.creationPreviews[0] == null) {

            // Gets the thumbnail width and height for the creation widget's size from slot 4. The
            // four creation values are filled but not read in this method.
            if (!SlotImages[4].TryDispatchSixRefs(
                                AppEnvironment.LayoutMetric12,
                                AppEnvironment.LayoutMetric19,
                                ref menuwidth,
                                ref menuheight,
                                ref creationA,
                                ref creationB,
                                ref creationC,
                                ref creationD,
                                false)) {
                return false; }

            // Preview 0 comes from CompositeLayer.Contrast at that size, and preview 1 from
            // Desaturate of preview 0 followed by Fade. A failure disposes what was made so far,
            // leaving preview 0 null so the next pass tries again.
            this.creationPreviews[0] = CompositeLayer.Contrast(
                                    14u,
                                    menuwidth,
                                    menuheight);
            if (this.creationPreviews[0] == null)
                return false;

            this.creationPreviews[1] = this.creationPreviews[0].Desaturate(14u);
            if (this.creationPreviews[1] == null) {
                this.creationPreviews[0].Dispose();
                creationPreviews[0] = null;
                return false; }

            if (!this.creationPreviews[1].Fade()) {
                this.creationPreviews[0].Dispose();
                creationPreviews[0] = null;

                creationPreviews[1].Dispose();
                creationPreviews[1] = null;
                return false; } }

        if ((images[7] == null)
            && (r1e[7] == null)
            && (nb[7] == null)) {
            // Slot 7 starts from CompositeLayer.Desaturate. It is composed under slot 6 with the
            // chosen transparency and faded when CreationState is at least 1.
            images[7]
                = CompositeLayer.Desaturate(11u);

            if (!this.HasSlot(7))
                return false;

            if (!this.SlotImages[7].ComposeUnder(
                                    this.SlotImages[6],
                                    state.Transparency)) {
                { ClearSlot(7);
                      return false;}}

            if (state.CreationState >= 1) {
                if (!this.SlotImages[7].Fade()) {
                    { ClearSlot(7);
                             return false; } } }

            if (!this.CreateSlotFromSource(
                    7,
                    vk,
                    indwidth,
                    indheight,
                    acind,
                    state.Preview,
                    index,
                    indtoprofile,
                    menustart,
                    indivx,
                    indivy,
                    gen1)) {
                return false;  } }
        else {
            { ClearSlot(7);
                  return false; } }

        // Only when FirstDirtySlot is between 0 and 7 does slot 7 pass the shared profile buffer
        // to ClearRegion; ApplyRequest later loads the same buffer into the correction widget.
        if (FirstDirtySlot >= 0)
                if (FirstDirtySlot <= 7)
                    if (!images[7].ClearRegion(profileData)) {
                { ClearSlot(7);
                          return false; } } }
    else {
        writeneeded = false;

        if (nb[7] == null)
            writeneeded = true;

        if (!this.ComputeSlot(
                    7,
                    vk,
                    indwidth,
                    state.Preview,
                    index,
                    indtoprofile,
                    menustart,
                    indivx,
                    indivy,
                    gen1)) {
            return false; } }

    RecordSlotOrder(
        count,
        7,
        writeneeded);

    if (invkid == 7)
        return true;


    writeneeded = false;

    if (count <= 8) {
        // At the neutral 4095, slot 8 reuses slot 7's image and nb entry. It takes a Desaturate
        // copy of r1e[7] when one exists, and otherwise calls CreateSlotFromPrevious.
        if (state.GrayLevel == 4095) {
            if ((images[8] == null)
                && (r1e[8] == null)
                && (nb[8] == null)) {
                images[8]
                    = images[7];

                nb[8]
                    = nb[7];

                if (r1e[7] != null) {
                    r1e[8]
                        = r1e[7].Desaturate(9u); }
                else {
                    if (!this.CreateSlotFromPrevious(
                            8,
                            indheight,
                            acind,
                            state.Preview,
                            index,
                            indtoprofile,
                            menustart,
                            indivx,
                            indivy,
                            gen1)) {
                        return false; } } }
            else {
                { ClearSlot(8);
                      return false;}}}
        else {
            if ((images[8] == null)
                && (r1e[8] == null)
                && (nb[8] == null)) {

                // Any other level works on a Desaturate copy of slot 7, passing the level three
                // times to TileRegion.
                images[8]
                    = images[7].Desaturate(11u);

                if (!this.HasSlot(8))
                    return false;

            if (!images[8].TileRegion(2, state.GrayLevel, state.GrayLevel, state.GrayLevel)) {
                { ClearSlot(8);
                    return false; } }

                if (!this.CreateSlotFromSource(
                    8,
                    vk,
                    indwidth,
                    indheight,
                    acind,
                    state.Preview,
                    index,
                    indtoprofile,
                    menustart,
                    indivx,
                    indivy,
                    gen1)) {
                return false; } }
            else {
                { ClearSlot(8);
                      return false; } } }

            // Tiles are made in both gray branches, but only when tile 0 is missing.
            if (this.enhancementPreviews[0] == null) {

                // Gets the tile size for the enhancement widget from slot 8. The other eight
                // values are filled but not read here.
                if (!this.SlotImages[8].TryDispatchTenRefsSwitched(
                            AppEnvironment.LayoutMetric11,
                            AppEnvironment.LayoutBandK,
                            ref menuwidth,
                            ref menuheight,
                            ref rargb,
                            ref argbypixels,
                            ref ebc,
                            ref ecd,
                            ref bed,
                            ref cbd,
                            ref dbe,
                            ref ceb,
                            false)) {
                    { ClearSlot(8);
                             return false; } }

            // Tile 0 is a Contrast thumbnail of slot 8, passed through Smooth.
            this.enhancementPreviews[0] = this.SlotImages[8].Contrast(
                                            7u,
                                            menuwidth,
                                            menuheight);

            if (this.enhancementPreviews[0]== null) {
                { ClearSlot(8);
                        return false; } }

            if (!this.enhancementPreviews[0].Smooth(false)) {
                { ClearSlot(8);
                        return false; } }


            // Tile pt is drawn from tile 0 with variant pt - 1, the same index slot 9 uses for
            // EnhancementState pt, so tile 5 matches EnhancementState 5 and variant 4. A tile
            // already present throws InvalidStateException.
            for (int pt = 1; pt <= 11; ++pt) {
                if (this.enhancementPreviews[pt] != null)
                        throw new InvalidStateException();

                this.enhancementPreviews[pt]
                    = global::PooledBitmap.CreateBlank(
                            7u,
                            menuwidth,
                            menuheight);

                if (this.enhancementPreviews[pt]== null) {
                    { ClearSlot(8);
                            return false;}}

                if (!enhancementPreviews[pt].DrawFrom(
                    2,
                    this.enhancementPreviews[0],
                    (uint)(pt - 1))) {
                    { ClearSlot(8);
                            return false;}}
                }
            }
    }
    else {
        writeneeded = false;

        if (nb[8] == null)
            writeneeded = true;

        if (!this.ComputeSlot(
                    8,
                    vk,
                    indwidth,
                    state.Preview,
                    index,
                    indtoprofile,
                    menustart,
                    indivx,
                    indivy,
                    gen1)) {
            return false; } }

    RecordSlotOrder(
        count,
        8,
        writeneeded);

    if (invkid == 8)
        return true;


    writeneeded = false;

    if (count <= 9) {
        // EnhancementState 0 reuses slot 8. The image and nb entry are shared, r1e is copied with
        // Desaturate when present, and HasFullSlot must then succeed.
        if (state.EnhancementState == 0) {
            if ((SlotImages[9] == null)
                && (r1e[9] == null)
                && (nb[9] == null)) {

                SlotImages[9]
                    = SlotImages[8];

                nb[9]
                    = nb[8];

                if (r1e[8] != null) {
                    r1e[9]
                        = r1e[8].Desaturate(9u); }
                else {
                    if (!this.CreateSlotFromPrevious(
                            9,
                            indheight,
                            acind,
                            state.Preview,
                            index,
                            indtoprofile,
                            menustart,
                            indivx,
                            indivy,
                            gen1)) {
                        return false; } }

                if (!this.HasFullSlot(9))
                    return false; }
            else
                { ClearSlot(9);
                      return false;}}
        else {
            if ((SlotImages[9] == null)
                && (r1e[9] == null)
                && (nb[9] == null)) {

                // Otherwise a blank image of slot 8's size is drawn from slot 8 with variant
                // EnhancementState - 1.
                SlotImages[9]
                    = global::PooledBitmap.CreateBlank(
                        11u, SlotImages[8].GetOriginX(),
                        SlotImages[8].GetOriginY());

                if (!HasSlot(9))
                    return false;

            if (!SlotImages[9].DrawFrom(
                                                2,
                                                SlotImages[8],
                                                (uint)(state.EnhancementState - 1))) {
                { ClearSlot(9);
                    return false; } }

                if (!this.CreateSlotFromSource(
                    9,
                    vk,
                    indwidth,
                    indheight,
                    acind,
                    state.Preview,
                    index,
                    indtoprofile,
                    menustart,
                    indivx,
                    indivy,
                    gen1)) {
                return false; } }
            else
                { ClearSlot(9);
                      return false; } }

        // When FirstDirtySlot is between 0 and 9 and no preview is cached, previewImage is made
        // from slot 9. It goes through Solarize with the LayoutMarginF by LayoutMarginG bounds
        // when either side exceeds them, and through Desaturate otherwise. ApplyRequest later
        // hands it to the comparator and drops it.
        if (FirstDirtySlot >= 0)
            if (FirstDirtySlot <= 9) {
                if (this.previewImage == null) {

                    if ((images[9].GetOriginX() > AppEnvironment.LayoutMarginF)
                        || (images[9].GetOriginY() > AppEnvironment.LayoutMarginG)) {

                        this.previewImage
                            = images[9].Solarize(
                                            9u,
                                            AppEnvironment.LayoutMarginF,
                                            AppEnvironment.LayoutMarginG,
                                            false); }
                    else {
                        this.previewImage
                            = images[9].Desaturate(9u); }

                    if (previewImage == null) {
                        { ClearSlot(9);
                                return false; } } }} }
    else {
        writeneeded = false;

        if (nb[9] == null)
            writeneeded = true;

        if (!this.ComputeSlot(
                    9,
                    vk,
                    indwidth,
                    state.Preview,
                    index,
                    indtoprofile,
                    menustart,
                    indivx,
                    indivy,
                    gen1)) {
            return false; } }

    RecordSlotOrder(
        count,
        9,
        writeneeded);

    if (invkid == 9)
        return true;


    writeneeded = false;

    if (count <= 10) {
        // Slot 10 is a blank image of slot 9's size, which LinkSurfacesWithKey combines from slots
        // 4 and 9 using ColumnCount.
        if ((SlotImages[10] == null)
            && (r1e[10] == null)
            && (nb[10] == null)) {

            SlotImages[10] = global::PooledBitmap.CreateBlank(11u,
                                SlotImages[9].GetOriginX(),
                                SlotImages[9].GetOriginY());

            if (!this.HasSlot(10))
                return false;

            if (!this.SlotImages[10].LinkSurfacesWithKey(
                                                this.SlotImages[4],
                                                this.SlotImages[9],
                                                state.ColumnCount)) {
            { ClearSlot(10);
                    return false; } }

            if (!this.CreateSlotFromSource(
                    10,
                    vk,
                    indwidth,
                    indheight,
                    acind,
                    state.Preview,
                    index,
                    indtoprofile,
                    menustart,
                    indivx,
                    indivy,
                    gen1)) {
                return false; } }
        else {
            { ClearSlot(10);
                    return false; } } }
    else {
        writeneeded = false;

        if (nb[10] == null)
            writeneeded = true;

        if (!this.ComputeSlot(
                    10,
                    vk,
                    indwidth,
                    state.Preview,
                    index,
                    indtoprofile,
                    menustart,
                    indivx,
                    indivy,
                    gen1)) {
            return false; } }

    RecordSlotOrder(
        count,
        10,
        writeneeded);

    if (invkid == 10)
        return true;

    // Reached only when invkid is none of 6 to 10 and no step has failed.
    throw new InvalidStateException(); }
}
