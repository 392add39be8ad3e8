/*
 * Builds a carbon-sketch result as a chain of stage images numbered 6 to 10, each made from the
 * one before it, and wires five option panels to those stages. EnterFullScreen creates the panels,
 * and CreateLayerData copies their control values into a RenderState. ProcessLayers uses that
 * state to build or re-render each stage in order. OnCommit then pushes thumbnails, the buffer
 * filled at stage 7 and the comparator preview into the panel controls. Reset, refresh and scroll
 * handlers call RefreshStage, RefreshStage2 or RefreshStagesFrom with their own stage number, and
 * OnDisposeLayers drops panel data tied to stages that will be rebuilt.
 */
using System.Drawing;
using System.Windows.Forms;

internal sealed class CarbonSketchEffect : CanvasOperationBase
{
    private const int ReservedSlot0 = 0;
    private const int ReservedSlot1 = 1;
    private const int ReservedSlot2 = 2;
    private const int ReservedSlot3 = 3;
    private const int ReservedSlot4 = 4;
    private const int ReservedSlot4Alt = 4;
    private const int PixelFormat = 11;
    /// <summary>
    /// Each resetting flag is set while its Reset method changes controls. The matching Refresh
    /// method checks the flag and skips its RefreshStage call while it is set, and ApplyGamma
    /// checks resettingBrightness the same way.
    /// </summary>
    private bool resettingBrightness = false;
    private GammaFilter gammaFilter = null;
    private ChildHolder brightnessLabel = null;
    private NumericSpinner brightnessSpinner = null;
    /// <summary>
    /// Holds 1024 rented bytes, which histogramData reads as 256 uint values. ProcessLayers fills
    /// them from stage 7 and OnCommit passes them to gammaFilter.
    /// </summary>
    private PooledBuffer histogramBuffer = null;
    private unsafe uint* histogramData = null;
    /// <summary>
    /// Built at stage 9 in ProcessLayers only while this field is null. OnCommit hands it to
    /// comparatorSlider and nulls the field, so the next run builds a new one.
    /// </summary>
    private IBitmap comparatorPreview = null;
    private SliderControl comparatorSlider = null;
    /// <summary>
    /// Twelve keypad thumbnails. Cell 0 is the base scaled from stage 8, and cell i for i from 1 to
    /// 11 is that base passed through the same k call that stage 9 applies for dramaIndex i.
    /// </summary>
    private IBitmap[] dramaCells = new IBitmap[12];
    private Keypad dramaKeypad = null;
    /// <summary>
    /// Two thumbnails for the transparency filter, made together at stage 7. If the second cannot
    /// be made, the first is disposed as well, so they are either both set or both null.
    /// </summary>
    private IBitmap[] transparencyImages = new IBitmap[2];
    private TransparencyFilter transparencyFilter = null;
    private ChildHolder comparatorLabel = null;
    private NumericSpinner comparatorSpinner = null;
    private bool resettingMask = false;
    private bool resettingComparator = false;
    private bool resettingCreation = false;
    private bool resettingDrama = false;
    private ChildHolder transparencyLabel = null;
    private NumericSpinner transparencySpinner = null;
    private ac iconSource = null;
    /// <summary>
    /// The buffer is rented here because ProcessLayers and OnCommit use histogramData with no null
    /// check. A failed rent throws InvalidStateFault rather than leaving the pointer null.
    /// </summary>
    public unsafe CarbonSketchEffect()
    {
      this.iconSource = new ac();
      SetIconFromBitmap(iconSource.cn());
      histogramBuffer = MemoryPool.RentBytes(1024, false);
      if (histogramBuffer == null)
      {
        throw new InvalidStateFault();
      }
      histogramData = (uint*)histogramBuffer.dataPointer;
    }
    /// <summary>
    /// The mask panel has only reset and refresh actions and no controls, so its height is set
    /// straight from CursorCatalog.eci before G1 is called.
    /// </summary>
    private OptionsPanel CreateMaskPanel()
    {
      OptionsPanel panel = null;
      string name = "Mask - extracted from sketch";
      uint flags = (uint)12;
      CommandButton.ActionHandler[] functions = new CommandButton.ActionHandler[2];
      functions[0] = new CommandButton.ActionHandler(ResetMask);
      functions[1] = new CommandButton.ActionHandler(RefreshMask);
      panel = new OptionsPanel(name, flags, functions, true, false, false, 1, true, true, false, false, new HoverTracker.RenderHandler(OnMaskTabSelected), null, true, true);
      panel.k(CursorCatalog.eci);
      panel.G1();
      return panel;
    }
    /// <summary>
    /// When a stage 0 image exists, the stage 6 tab passes both its y2 and E2 checks, and no
    /// request is pending, R3 is called on that tab before the selection is handled. Every
    /// On...TabSelected handler repeats this with its own stage number.
    /// </summary>
    private void OnMaskTabSelected(HoverTracker tracker)
    {
      if (stageImages[0] != null && stageTabs[6].y2() == true && stageTabs[6].E2() == true)
      {
        if (currentRequest == null)
        {
          stageTabs[6].R3();
        }
      }
      SelectStageTab(tracker, false);
    }
    private void RefreshMask()
    {
      if (resettingMask == false)
      {
        RefreshStage(6);
      }
    }
    /// <summary>
    /// The mask has no control values to restore, so the reset refreshes stage 6 and every later
    /// stage, then calls R3 on the tab when its y2 check holds.
    /// </summary>
    private void ResetMask()
    {
      SuspendDepth++;
      resettingMask = true;
      resettingMask = false;
      SuspendDepth--;
      RefreshStage2(6);
      RefreshStagesFrom(6);
      if (stageTabs[6].y2() == true)
      {
        stageTabs[6].R3();
      }
    }
    private void OnCreationTabSelected(HoverTracker tracker)
    {
      if (stageImages[0] != null && stageTabs[7].y2() == true && stageTabs[7].E2() == true)
      {
        if (currentRequest == null)
        {
          stageTabs[7].R3();
        }
      }
      SelectStageTab(tracker, false);
    }
    /// <summary>
    /// Marks stage 7 unless the spinner's N() reports true. The label value is padded to three
    /// characters, so 5 shows as "  5".
    /// </summary>
    private void OnTransparencyScroll(object sender, ScrollEventArgs args)
    {
      if (allowScrollUpdates == false)
      {
        if (transparencySpinner.N() == false)
        {
          RefreshStage2(7);
        }
      }
      else
      {
        if (transparencySpinner.N() == false)
        {
          RefreshStage2(7);
        }
      }
      transparencyLabel.E("Transparency of the source image in what regards the mask : " + transparencySpinner.L().ToString().PadLeft(3, ' '));
    }
    private void RefreshCreation()
    {
      if (resettingCreation == false)
      {
        RefreshStage(7);
      }
    }
    private void RefreshDrama()
    {
      if (resettingDrama == false)
      {
        RefreshStage(9);
      }
    }
    /// <summary>
    /// Index 1 is the keypad's starting selection, as set in CreateDramaPanel. The keypad changes
    /// while SuspendDepth is raised and resettingDrama is set, and stage 9 onward is refreshed only
    /// after both are undone.
    /// </summary>
    private void ResetDrama()
    {
      SuspendDepth++;
      resettingDrama = true;
      dramaKeypad.SetSelectedIndex(1);
      resettingDrama = false;
      SuspendDepth--;
      RefreshStage2(9);
      RefreshStagesFrom(9);
      if (stageTabs[9].y2() == true)
      {
        stageTabs[9].R3();
      }
    }
    private void OnDramaTabSelected(HoverTracker tracker)
    {
      if (stageImages[0] != null && stageTabs[9].y2() == true && stageTabs[9].E2() == true)
      {
        if (currentRequest == null)
        {
          stageTabs[9].R3();
        }
      }
      SelectStageTab(tracker, false);
    }
    /// <summary>
    /// Any keypad change marks stage 9. The new index is read later by CreateLayerData.
    /// </summary>
    private void OnKeypadChanged(Keypad keypad)
    {
      RefreshStage2(9);
    }
    /// <summary>
    /// Actions 0 and 1 both go to GetSize, 2 to reset and 3 to refresh, the same layout as the
    /// brightness, creation and comparator panels. The panel height comes from the keypad's
    /// location plus its border width.
    /// </summary>
    private OptionsPanel CreateDramaPanel()
    {
      OptionsPanel panel = null;
      string name = "Carbon sketch - drama-enhancements options";
      uint flags = (uint)262158;
      CommandButton.ActionHandler[] functions = new CommandButton.ActionHandler[4];
      functions[0] = new CommandButton.ActionHandler(this.GetSize);
      functions[1] = new CommandButton.ActionHandler(this.GetSize);
      functions[2] = new CommandButton.ActionHandler(ResetDrama);
      functions[3] = new CommandButton.ActionHandler(this.RefreshDrama);
      panel = new OptionsPanel(name, flags, functions, true, false, false, 1, true, true, false, false, new HoverTracker.RenderHandler(this.OnDramaTabSelected), null, true, true);
      dramaKeypad = Keypad.CreateWithState(panel, 0, new Point(0, 0), new Size(CursorCatalog.ebu, CursorCatalog.K), new Keypad.ChangedHandler(this.OnKeypadChanged), true, true);
      dramaKeypad.SetSelectedIndex(1);
      panel.k(dramaKeypad.GetLocation().Y + dramaKeypad.GetBorderWidth());
      panel.G1();
      return panel;
    }
    /// <summary>
    /// 4095 is the midpoint of the spinner's 0 to 8190 range, and the label shows the distance from
    /// it. A value of 4000 reads "Darkening for gray  : 95", 4200 reads "Brightening for gray  :
    /// 105", and exactly 4095 reads "Maintain for gray  : 0".
    /// </summary>
    private void OnBrightnessScroll(object sender, ScrollEventArgs args)
    {
      if (allowScrollUpdates == true)
      {
        ApplyGamma();
        if (brightnessSpinner.N() == false)
        {
          RefreshStage2(8);
        }
      }
      else if (brightnessSpinner.N() == false)
      {
        ApplyGamma();
        RefreshStage2(8);
      }
      if (brightnessSpinner.L() == 4095)
      {
        brightnessLabel.E("Maintain for gray  : 0");
        return;
      }
      if (brightnessSpinner.L() < 4095)
      {
        brightnessLabel.E("Darkening for gray  : " + (4095 - brightnessSpinner.L()));
        return;
      }
      brightnessLabel.E("Brightening for gray  : " + (brightnessSpinner.L() - 4095));
    }
    private void RefreshBrightness()
    {
      if (resettingBrightness == false)
      {
        RefreshStage(8);
      }
    }
    /// <summary>
    /// Passes the spinner value to gammaFilter.H only when no brightness reset is running, a stage
    /// 0 image exists, and the filter's D() returns false.
    /// </summary>
    private void ApplyGamma()
    {
      if (resettingBrightness == false)
      {
        if (stageImages[0] != null)
          if (gammaFilter.D() == false)
          {
            gammaFilter.H(brightnessSpinner.L());
          }
      }
      return;
    }
    private void OnBrightnessTabSelected(HoverTracker tracker)
    {
      if (stageImages[0] != null && stageTabs[8].y2() == true && stageTabs[8].E2() == true)
      {
        if (currentRequest == null)
        {
          stageTabs[8].R3();
        }
      }
      SelectStageTab(tracker, false);
    }
    /// <summary>
    /// Restores 4095 while SuspendDepth is raised, then marks stage 8, reapplies gamma and
    /// refreshes stage 8 onward. ApplyGamma must run after resettingBrightness is cleared, because
    /// it does nothing while that flag is set.
    /// </summary>
    private void ResetBrightness()
    {
      SuspendDepth++;
      resettingBrightness = true;
      brightnessSpinner.M(4095);
      brightnessLabel.E("Maintain for gray : 0");
      resettingBrightness = false;
      SuspendDepth--;
      RefreshStage2(8);
      ApplyGamma();
      RefreshStagesFrom(8);
      if (stageTabs[8].y2() == true)
      {
        stageTabs[8].R3();
      }
    }
    /// <summary>
    /// Controls are stacked from the top. The gamma filter sits at the origin, the label is placed
    /// below it by CursorCatalog.ecg, the spinner shares the label's row, and the panel height ends
    /// below the label.
    /// </summary>
    private OptionsPanel CreateBrightnessPanel()
    {
      OptionsPanel panel = null;
      string name = "Carbon-sketch - brighteness-correction options";
      uint flags = (uint)262158;
      CommandButton.ActionHandler[] functions = new CommandButton.ActionHandler[4];
      functions[0] = new CommandButton.ActionHandler(this.GetSize);
      functions[1] = new CommandButton.ActionHandler(this.GetSize);
      functions[2] = new CommandButton.ActionHandler(this.ResetBrightness);
      functions[3] = new CommandButton.ActionHandler(this.RefreshBrightness);
      panel = new OptionsPanel(name, flags, functions, true, false, false, 1, true, true, false, false, new HoverTracker.RenderHandler(this.OnBrightnessTabSelected), null, true, true);
      gammaFilter = GammaFilter.z(panel, 0, new Point(0, 0), new Size(CursorCatalog.ecn, CursorCatalog.ecm), true, true);
      brightnessLabel = ChildHolder.y(panel, "Maintain for gray : 0", new Point(CursorCatalog.Z, gammaFilter.f().Y + gammaFilter.m() + CursorCatalog.ecg), true, new Size(CursorCatalog.U, 0), true);
      // The range is 0 to 4095 shifted left once, which is 8190, and the spinner starts at 4095.
      // ProcessLayers treats 4095 as a pass-through for stage 8.
      brightnessSpinner = NumericSpinner.z(panel, new Point(CursorCatalog.ece, brightnessLabel.f().Y), CursorCatalog.V, 0, 4095 << 1, 1, 50, 4095, true);
      brightnessSpinner.O(new NumericSpinner.SliderScrollHandler(this.OnBrightnessScroll));
      panel.k(brightnessLabel.f().Y + brightnessLabel.m() + CursorCatalog.eci);
      panel.G1();
      return panel;
    }
    /// <summary>
    /// A change made in the transparency filter itself marks stage 7, the same as a spinner scroll.
    /// </summary>
    private void OnTransparencyChanged(TransparencyFilter filter)
    {
      RefreshStage2(7);
    }
    /// <summary>
    /// The transparency spinner starts at 128 within 0 to 1024, and the label text carries the same
    /// 128. The filter starts with H(1).
    /// </summary>
    private OptionsPanel CreateCreationPanel()
    {
      OptionsPanel panel = null;
      string name = "Carbon-sketch - creation options";
      uint flags = (uint)262158;
      CommandButton.ActionHandler[] functions = new CommandButton.ActionHandler[4];
      functions[0] = new CommandButton.ActionHandler(this.GetSize);
      functions[1] = new CommandButton.ActionHandler(this.GetSize);
      functions[2] = new CommandButton.ActionHandler(ResetCreation);
      functions[3] = new CommandButton.ActionHandler(this.RefreshCreation);
      panel = new OptionsPanel(name, flags, functions, true, false, false, 1, true, true, false, false, new HoverTracker.RenderHandler(OnCreationTabSelected), null, true, true);
      transparencyFilter = TransparencyFilter.A(panel, 0, new Point(0, 0), new Size(CursorCatalog.ebv, CursorCatalog.ecc), new TransparencyFilter.TransparencyChangedHandler(OnTransparencyChanged), true, true);
      transparencyFilter.H(1);
      transparencyLabel = ChildHolder.z(panel, "Transparency of the source image in what regards the mask : 128", new Point(CursorCatalog.Z, transparencyFilter.m() + transparencyFilter.f().Y + CursorCatalog.ecg), true, new Size(CursorCatalog.U, 0), true, true);
      this.transparencySpinner = NumericSpinner.A(panel, new Point(CursorCatalog.ece, transparencyLabel.f().Y), CursorCatalog.V, 0, 1024, 1, 20, 128, true, true);
      this.transparencySpinner.O(new NumericSpinner.SliderScrollHandler(OnTransparencyScroll));
      panel.k(transparencyLabel.f().Y + transparencyLabel.m() + CursorCatalog.eci);
      panel.G1();
      return panel;
    }
    /// <summary>
    /// Puts the filter back to H(1) and the spinner back to 128, as CreateCreationPanel sets them,
    /// then refreshes stage 7 and all later stages.
    /// </summary>
    private void ResetCreation()
    {
      SuspendDepth++;
      resettingCreation = true;
      transparencyFilter.H(1);
      transparencyLabel.E("Transparency : 128");
      transparencySpinner.M(128);
      resettingCreation = false;
      SuspendDepth--;
      RefreshStage2(7);
      RefreshStagesFrom(7);
      if (stageTabs[7].y2() == true)
      {
        stageTabs[7].R3();
      }
    }
    private void OnComparatorTabSelected(HoverTracker tracker)
    {
      if (stageImages[0] != null && stageTabs[10].y2() == true && stageTabs[10].E2() == true && currentRequest == null)
      {
        stageTabs[10].R3();
      }
      SelectStageTab(tracker, false);
    }
    private void RefreshComparator()
    {
      if (resettingComparator == false)
      {
        RefreshStage(10);
      }
    }
    /// <summary>
    /// The comparator spinner is created with 0 for its start and both range arguments. Its working
    /// values come later from ResetComparator or CreateLayerData.
    /// </summary>
    private OptionsPanel CreateComparatorPanel()
    {
      OptionsPanel panel = null;
      string name = "Before-and-after images' comparator - options";
      uint flags = (uint)262158;
      CommandButton.ActionHandler[] functions = new CommandButton.ActionHandler[4];
      functions[0] = new CommandButton.ActionHandler(this.GetSize);
      functions[1] = new CommandButton.ActionHandler(this.GetSize);
      functions[2] = new CommandButton.ActionHandler(ResetComparator);
      functions[3] = new CommandButton.ActionHandler(RefreshComparator);
      panel = new OptionsPanel(name, flags, functions, true, false, false, 1, true, true, false, false, new HoverTracker.RenderHandler(OnComparatorTabSelected), null, true, true);
      comparatorSlider = SliderControl.Create(panel, 0, new Point(0, 0), new Size(CursorCatalog.ecj, CursorCatalog.eck), null, true, true);
      comparatorLabel = ChildHolder.y(panel, "Count of first-image's columns to show : 0", new Point(CursorCatalog.Z, comparatorSlider.GetBorderWidth() + comparatorSlider.GetLocation().Y + CursorCatalog.ecf), true, new Size(CursorCatalog.U, 0), true);
      comparatorSpinner = NumericSpinner.z(panel, new Point(CursorCatalog.ece, comparatorLabel.f().Y), CursorCatalog.V, 0, 0, 1, 20, 0, true);
      comparatorSpinner.O(new NumericSpinner.SliderScrollHandler(OnComparatorScroll));
      panel.k(comparatorLabel.f().Y + comparatorLabel.m() + CursorCatalog.eci);
      panel.G1();
      return panel;
    }
    /// <summary>
    /// With a stage 4 image, H gets acy() minus 1 and M gets half of that rounded down, because the
    /// shift binds after the subtraction. For example, acy() of 641 gives 640 and 320. Without a
    /// stage 4 image, H gets 0 and the label shows 0.
    /// </summary>
    private void ResetComparator()
    {
      SuspendDepth++;
      resettingComparator = true;
      if (stageImages[4] != null)
      {
        comparatorSpinner.H(stageImages[4].acy() - 1);
        comparatorSpinner.M(stageImages[4].acy() - 1 >> 1);
        comparatorLabel.E("Count of first-image's columns to show : " + comparatorSpinner.L().ToString());
      }
      else
      {
        comparatorSpinner.H(0);
        comparatorLabel.E("Count of first-image's columns to show : " + 0);
      }
      resettingComparator = false;
      SuspendDepth--;
      RefreshStage2(10);
      RefreshStagesFrom(10);
      if (stageTabs[10].y2() == true)
      {
        stageTabs[10].R3();
      }
    }
    /// <summary>
    /// When scroll updates are allowed, the slider position follows the spinner at once if the
    /// slider holds an image. In both modes stage 10 is marked only when N() is false.
    /// </summary>
    private void OnComparatorScroll(object sender, ScrollEventArgs args)
    {
      if (allowScrollUpdates == true)
      {
        if (comparatorSlider.HasImage())
        {
          comparatorSlider.SetPosition(comparatorSpinner.L());
        }
        if (comparatorSpinner.N() == false)
        {
          RefreshStage2(10);
        }
      }
      else if (comparatorSpinner.N() == false)
      {
        RefreshStage2(10);
      }
      comparatorLabel.E("Count of first-image's columns to show :  " + comparatorSpinner.L().ToString());
      return;
    }
    /// <summary>
    /// Each block runs when the rebuild starts at or before the stage named in its test. The
    /// comparator spinner gets H(0) from stage 4, the transparency thumbnails go from stage 5, the
    /// gamma filter is cleared below 8, the drama cells go below 9, and the comparator image is
    /// dropped below 10. Freed slots are set to null because ProcessLayers rebuilds these
    /// thumbnails only when slot 0 is null.
    /// </summary>
    protected sealed override void OnDisposeLayers(int fromStage)
    {
      if (fromStage <= 4)
      {
        resettingComparator = true;
        comparatorSpinner.H(0);
        resettingComparator = false;
      }
      if (fromStage <= 5)
      {
        for (int i = 0; i < 2; i++)
        {
          if (transparencyImages[i] != null)
          {
            transparencyImages[i].Dispose();
            transparencyImages[i] = null;
          }
        }
        this.transparencyFilter.O(null);
      }
      if (fromStage < 8)
      {
        gammaFilter.E();
      }
      if (fromStage < 9)
      {
        for (int i = 0; i < 12; i++)
        {
          if (dramaCells[i] != null)
          {
            dramaCells[i].Dispose();
            dramaCells[i] = null;
          }
        }
        this.dramaKeypad.ApplyCells(null);
      }
      if (fromStage < 10)
      {
        comparatorSlider.ApplyImage(null, 0, 0);
      }
    }
    protected sealed override OptionsPanel[] GetScreenWidth()
    {
      OptionsPanel[] panels = new OptionsPanel[0];
      return panels;
    }
    protected sealed override string[] MinimizeForm()
    {
      return new string[] { };
    }
    /// <summary>
    /// Panels are returned in stage order 6 to 10. GetExtraIndices and GetExtraNames also have five
    /// entries each, in that same order.
    /// </summary>
    protected sealed override OptionsPanel[] EnterFullScreen()
    {
      OptionsPanel[] panels = new OptionsPanel[5];
      int index = 0;
      panels[index] = CreateMaskPanel();
      index++;
      panels[index] = CreateCreationPanel();
      index++;
      panels[index] = CreateBrightnessPanel();
      index++;
      panels[index] = CreateDramaPanel();
      index++;
      panels[index] = CreateComparatorPanel();
      index++;
      return panels;
    }
    protected sealed override int[] GetExtraIndices()
    {
      int[] indices;
      indices = new int[] { 5, 6, 7, 8, -1,  };
      return indices;
    }
    protected sealed override string[] GetExtraNames()
    {
      string[] names;
      names = new string[]
                {
                    "Mask - image extracted from sketch",
                    "Carbon-sketch - created image",
                    "Carbon-sketch - gamma corrected image",
                    "Carbon-sketch - drama-enhanced image",
                    "Before-and-after images' comparator - options"
                };
      return names;
    }
    /// <summary>
    /// Copies every control value the stages need, so ProcessLayers works from a fixed snapshot
    /// rather than live controls. If skipSecond, skipFirst or skipThird is set, only the flags are
    /// filled and the other fields keep their defaults.
    /// </summary>
    protected sealed override object CreateLayerData(int width, int height, bool flag, int toStage, bool precise, bool skipFirst, bool skipSecond, bool extraOption, bool skipThird)
    {
      RenderState state = null;
      state = new RenderState();
      state.precise = precise;
      state.extraOption = extraOption;
      state.skipThird = skipThird;
      state.skipSecond = skipSecond;
      state.skipFirst = skipFirst;
      if (state.skipSecond == true)
      {
        return state;
      }
      if (state.skipFirst == true)
      {
        return state;
      }
      if (state.skipThird == true)
      {
        return state;
      }
      state.transparencyMode = transparencyFilter.E();
      state.transparency = (uint)transparencySpinner.L();
      state.grayLevel = brightnessSpinner.L();
      state.dramaIndex = dramaKeypad.GetSelectedIndex();
      state.comparatorColumns = (uint)comparatorSpinner.L();
      // When stage 10 is requested while the spinner's J() is 0, the spinner is set from width:
      // width 801 gives H(800), M(400) and comparatorColumns 400. resettingComparator is held so
      // that RefreshComparator ignores any call made during the change.
      if (toStage >= 10 && comparatorSpinner.J() == 0)
      {
        resettingComparator = true;
        comparatorSpinner.H(width - 1);
        comparatorSpinner.M(width - 1 >> 1);
        resettingComparator = false;
        state.comparatorColumns = (uint)(width - 1 >> 1);
      }
      return state;
    }
    /// <summary>
    /// Every check before the early returns throws NullArgumentFault, including layerData of the
    /// wrong type. Open, clipboard and apply requests change no control. For other requests, a
    /// control is updated when its stage lies between stageIndex and stageCount; stageIndex 7 with
    /// stageCount 9 updates all four.
    /// </summary>
    protected sealed override unsafe void OnCommit(ImageWorkspace.OperationRequest request)
    {
      if (request == null)
      {
        throw new NullArgumentFault();
      }
      if ((request.resultImage == null))
      {
        throw new NullArgumentFault();
      }
      if (!(request.resultImage is CanvasOperationBase.OperationState))
      {
        throw new NullArgumentFault();
      }
      if (((request.resultImage as CanvasOperationBase.OperationState).layerData == null))
      {
        throw new NullArgumentFault();
      }
      if (!((request.resultImage as CanvasOperationBase.OperationState).layerData is RenderState))
      {
        throw new NullArgumentFault();
      }
      if (request.isOpenOp == true)
      {
        return;
      }
      if (request.isClipboardOp == true)
      {
        return;
      }
      if (request.isApplyOp == true)
      {
        return;
      }
      // On success the controls receive their new data without the stage images being checked. The
      // path below checks each stage image and clears the control when that image is null.
      if (request.succeeded == true)
      {
        if (request.stageIndex <= 7 && request.stageCount >= 7)
        {
          transparencyFilter.N(transparencyImages);
        }
        if (request.stageIndex <= 8 && request.stageCount >= 8)
        {
          gammaFilter.T(histogramData);
          ApplyGamma();
        }
        if (request.stageIndex <= 8 && request.stageCount >= 8)
        {
          dramaKeypad.SetCells(dramaCells);
        }
        if (request.stageIndex <= 9 && request.stageCount >= 9)
        {
          // The slider takes the preview together with stage 9's acy() and the current spinner
          // value. The field is then nulled so ProcessLayers builds a fresh preview next time.
          comparatorSlider.ApplyImage(comparatorPreview, (uint)stageImages[9].acy(), comparatorSpinner.L());
          comparatorPreview = null;
        }
        return;
      }
      if (request.stageIndex <= 7 && request.stageCount >= 7)
      {
        if (stageImages[7] == null)
        {
          transparencyFilter.O(null);
        }
        else
        {
          transparencyFilter.N(transparencyImages);
        }
      }
      if (request.stageIndex <= 8 && request.stageCount >= 8)
      {
        if (stageImages[8] == null)
        {
          gammaFilter.E();
        }
        else
        {
          gammaFilter.T(histogramData);
          ApplyGamma();
        }
      }
      if (request.stageIndex <= 8 && request.stageCount >= 8)
      {
        if (stageImages[8] == null)
        {
          dramaKeypad.ApplyCells(null);
        }
        else
        {
          dramaKeypad.SetCells(dramaCells);
        }
      }
      if (request.stageIndex <= 9 && request.stageCount >= 9)
      {
        if (stageImages[9] == null)
        {
          comparatorSlider.SetImage(null, 0, 0);
          return;
        }
        comparatorSlider.ApplyImage(comparatorPreview, (uint)stageImages[9].acy(), comparatorSpinner.L());
        comparatorPreview = null;
      }
    }
    /// <summary>
    /// Walks stages 6 to 10 in order. A stage at or after fromStage is built fresh, which needs its
    /// image, preview and source slots all empty; otherwise the stage is cleared and false is
    /// returned. A stage below fromStage is only re-rendered through ProcessStageRender.
    /// SetStageBaseline follows each stage, and the method returns true once toStage is done, so
    /// toStage 8 runs stages 6, 7 and 8 only.
    /// </summary>
    protected sealed override unsafe bool ProcessLayers(object state, IBitmap[] images, int toStage, int fromStage, IBitmap[] sources, IBitmap[] previews, int width, int height, int previewWidth, int previewHeight, int areaLeft, int areaTop, int areaRight, int areaBottom, bool flag, int originX, int originY)
    {
      RenderState renderState = null;
      bool reuseSource = false;
      int fitWidth = 0;
      int fitHeight = 0;
      int fitValue3 = 0;
      int fitValue4 = 0;
      int fitValue5 = 0;
      int fitValue6 = 0;
      int fitValue7 = 0;
      int fitValue8 = 0;
      int fitValue9 = 0;
      int fitValue10 = 0;
      int scaleValue3 = 0;
      int scaleValue4 = 0;
      int scaleValue5 = 0;
      int scaleValue6 = 0;
      // Checks throw NullArgumentFault for a wrong state type, for sizes below 1, and for a stage
      // range outside 0 to stageImages.Length minus 1 or with fromStage after toStage. They throw
      // InvalidStateFault when stageImages, sources or previews is null.
      if (state == null)
      {
        throw new NullArgumentFault();
      }
      if ((!(state is RenderState)))
      {
        throw new NullArgumentFault();
      }
      if (width < 1)
      {
        throw new NullArgumentFault();
      }
      if (height < 1)
      {
        throw new NullArgumentFault();
      }
      if (previewWidth < 1)
      {
        throw new NullArgumentFault();
      }
      if (previewHeight < 1)
      {
        throw new NullArgumentFault();
      }
      if (toStage < 0)
      {
        throw new NullArgumentFault();
      }
      if (toStage >= stageImages.Length)
      {
        throw new NullArgumentFault();
      }
      if (fromStage < 0)
      {
        throw new NullArgumentFault();
      }
      if (fromStage > toStage)
      {
        throw new NullArgumentFault();
      }
      if (stageImages == null)
      {
        throw new InvalidStateFault();
      }
      if (sources == null)
      {
        throw new InvalidStateFault();
      }
      if (previews == null)
      {
        throw new InvalidStateFault();
      }
      renderState = (RenderState)state;
      reuseSource = false;
      int cellIndex;
      if (fromStage <= 6)
      {
        if (images[6] == null && previews[6] == null && sources[6] == null)
        {
          // The mask starts as a blank image with images[5]'s acy() and acz(). m2 then fills it
          // from images[5] with radius 2 and threshold 60.
          images[6] = PixelSurface.CreateBlank(11u, images[5].acy(), images[5].acz());
          if (!HasStageImage(6))
          {
            return false;
          }
          IBitmap target = images[6];
          IBitmap source = images[5];
          int radius = 2;
          int threshold = 60;
          int result = 0;
          if (target.m2(source, radius, threshold, out result) == false)
          {
            ClearStage(6);
            return false;
          }
          if (stageImages[6].f() == false)
          {
            ClearStage(6);
            return false;
          }
          if (this.ProcessStageFull(6, width, height, previewWidth, previewHeight, renderState.precise, originX, originY, areaLeft, areaTop, areaRight, areaBottom) == false)
          {
            return false;
          }
        }
        else
        {
          ClearStage(6);
          return false;
        }
      }
      else
      {
        // reuseSource is true only when no source is stored for this stage, and SetStageBaseline
        // receives it. The same pattern repeats for stages 7 to 10.
        reuseSource = false;
        if (sources[6] == null)
        {
          reuseSource = true;
        }
        if (this.ProcessStageRender(6, width, height, renderState.precise, originX, originY, areaLeft, areaTop, areaRight, areaBottom) == false)
        {
          return false;
        }
      }
      this.SetStageBaseline(fromStage, 6, reuseSource);
      if (toStage == 6)
      {
        return true;
      }
      reuseSource = false;
      if (fromStage <= 7)
      {
        // The transparency thumbnails are made once, sized by o3 to fit CursorCatalog.ebv by ecc,
        // and kept until OnDisposeLayers frees them.
        if (transparencyImages[0] == null)
        {
          if (stageImages[4].o3(CursorCatalog.ebv, CursorCatalog.ecc, ref fitWidth, ref fitHeight, ref scaleValue3, ref scaleValue4, ref scaleValue5, ref scaleValue6, false) == false)
          {
            return false;
          }
          transparencyImages[0] = selectionLayer.r1(14u, fitWidth, fitHeight);
          if (transparencyImages[0] == null)
          {
            return false;
          }
          transparencyImages[1] = transparencyImages[0].o1(14u);
          if (transparencyImages[1] == null)
          {
            transparencyImages[0].Dispose();
            transparencyImages[0] = null;
            return false;
          }
          if (transparencyImages[1].H() == false)
          {
            transparencyImages[0].Dispose();
            transparencyImages[0] = null;
            transparencyImages[1].Dispose();
            transparencyImages[1] = null;
            return false;
          }
        }
        if (images[7] == null && previews[7] == null && sources[7] == null)
        {
          images[7] = selectionLayer.o1(11u);
          if (!this.HasStageImage(7))
          {
            return false;
          }
          // adb combines stage 6 into the o1(11u) copy of selectionLayer using the snapshotted
          // transparency. H is applied after it only when transparencyMode is 1 or more.
          if (stageImages[7].adb(stageImages[6], renderState.transparency) == false)
          {
            ClearStage(7);
            return false;
          }
          if (renderState.transparencyMode >= 1 && stageImages[7].H() == false)
          {
            ClearStage(7);
            return false;
          }
          if (this.ProcessStageFull(7, width, height, previewWidth, previewHeight, renderState.precise, originX, originY, areaLeft, areaTop, areaRight, areaBottom) == false)
          {
            return false;
          }
        }
        else
        {
          ClearStage(7);
          return false;
        }
        // histogramData is refilled from stage 7 only when compareFromStage lies between 0 and 7.
        // A failed fill clears stage 7.
        if (compareFromStage >= 0)
          if (compareFromStage <= 7)
            if (!images[7].c2(histogramData))
            {
              ClearStage(7);
              return false;
            }
      }
      else
      {
        reuseSource = false;
        if (sources[7] == null)
        {
          reuseSource = true;
        }
        if (this.ProcessStageRender(7, width, height, renderState.precise, originX, originY, areaLeft, areaTop, areaRight, areaBottom) == false)
        {
          return false;
        }
      }
      this.SetStageBaseline(fromStage, 7, reuseSource);
      if (toStage == 7)
      {
        return true;
      }
      reuseSource = false;
      if (fromStage <= 8)
      {
        // At the neutral value 4095, stage 8 shares stage 7's image and source rather than copying
        // them. Only its preview is made, either with o1(9u) or through ProcessStageCopy.
        if (renderState.grayLevel == 4095)
        {
          if (images[8] == null && previews[8] == null && sources[8] == null)
          {
            images[8] = images[7];
            sources[8] = sources[7];
            if (previews[7] != null)
            {
              previews[8] = previews[7].o1(9u);
            }
            else
            {
              if (this.ProcessStageCopy(8, previewWidth, previewHeight, renderState.precise, originX, originY, areaLeft, areaTop, areaRight, areaBottom) == false)
              {
                return false;
              }
            }
          }
          else
          {
            ClearStage(8);
            return false;
          }
        }
        else
        {
          // Any other gray level works on an o1(11u) copy of stage 7 and passes the level three
          // times to p2 with mode 2.
          if (images[8] == null && previews[8] == null && sources[8] == null)
          {
            images[8] = images[7].o1(11u);
            if (!this.HasStageImage(8))
            {
              return false;
            }
            if (images[8].p2(2, renderState.grayLevel, renderState.grayLevel, renderState.grayLevel) == false)
            {
              ClearStage(8);
              return false;
            }
            if (this.ProcessStageFull(8, width, height, previewWidth, previewHeight, renderState.precise, originX, originY, areaLeft, areaTop, areaRight, areaBottom) == false)
            {
              return false;
            }
          }
          else
          {
            ClearStage(8);
            return false;
          }
        }
        // The keypad thumbnails are built once, sized by u3 to fit CursorCatalog.ebu by K. A
        // non-null slot after cell 0 means the twelve-cell set is out of step and throws
        // InvalidStateFault. Cell i receives k(2, cell 0, i minus 1), so cell 3 uses 2, the same
        // value stage 9 uses for dramaIndex 3.
        if (dramaCells[0] == null)
        {
          if (stageImages[8].u3(CursorCatalog.ebu, CursorCatalog.K, ref fitWidth, ref fitHeight, ref fitValue3, ref fitValue4, ref fitValue5, ref fitValue6, ref fitValue7, ref fitValue8, ref fitValue9, ref fitValue10, false) == false)
          {
            ClearStage(8);
            return false;
          }
          dramaCells[0] = stageImages[8].r1(7u, fitWidth, fitHeight);
          if (dramaCells[0] == null)
          {
            ClearStage(8);
            return false;
          }
          if (dramaCells[0].o(false) == false)
          {
            ClearStage(8);
            return false;
          }
          for (cellIndex = 1; cellIndex < 12; cellIndex++)
          {
            if (!(dramaCells[cellIndex] == null))
            {
              throw new InvalidStateFault();
            }
            dramaCells[cellIndex] = PixelSurface.CreateBlank(7u, fitWidth, fitHeight);
            if (dramaCells[cellIndex] == null)
            {
              ClearStage(8);
              return false;
            }
            if (dramaCells[cellIndex].k(2, dramaCells[0], (uint)(cellIndex - 1)) == false)
            {
              ClearStage(8);
              return false;
            }
          }
        }
      }
      else
      {
        reuseSource = false;
        if (sources[8] == null)
        {
          reuseSource = true;
        }
        if (this.ProcessStageRender(8, width, height, renderState.precise, originX, originY, areaLeft, areaTop, areaRight, areaBottom) == false)
        {
          return false;
        }
      }
      this.SetStageBaseline(fromStage, 8, reuseSource);
      if (toStage == 8)
      {
        return true;
      }
      reuseSource = false;
      if (fromStage <= 9)
      {
        // dramaIndex 0 passes stage 8 through by sharing its image and source, the same way gray
        // level 4095 does at stage 8, with an extra HasStageData check. Any other index builds a
        // blank image and applies k with dramaIndex minus 1.
        if (renderState.dramaIndex == 0)
        {
          if (stageImages[9] == null && previews[9] == null && sources[9] == null)
          {
            stageImages[9] = stageImages[8];
            sources[9] = sources[8];
            if (previews[8] != null)
            {
              previews[9] = previews[8].o1(9u);
            }
            else
            {
              if (this.ProcessStageCopy(9, previewWidth, previewHeight, renderState.precise, originX, originY, areaLeft, areaTop, areaRight, areaBottom) == false)
              {
                return false;
              }
            }
            if (this.HasStageData(9) == false)
            {
              return false;
            }
          }
          else
          {
            ClearStage(9);
            return false;
          }
        }
        else
        {
          if (stageImages[9] == null && previews[9] == null && sources[9] == null)
          {
            stageImages[9] = PixelSurface.CreateBlank(11u, stageImages[8].acy(), stageImages[8].acz());
            if (!this.HasStageImage(9))
            {
              return false;
            }
            if (stageImages[9].k(2, stageImages[8], (uint)(renderState.dramaIndex - 1)) == false)
            {
              ClearStage(9);
              return false;
            }
            if (this.ProcessStageFull(9, width, height, previewWidth, previewHeight, renderState.precise, originX, originY, areaLeft, areaTop, areaRight, areaBottom) == false)
            {
              return false;
            }
          }
          else
          {
            ClearStage(9);
            return false;
          }
        }
        // The comparator preview is made only when compareFromStage lies between 0 and 9 and none
        // is held. It is scaled down with z1 when images[9]'s acy() exceeds ecj or its acz()
        // exceeds eck; otherwise it is copied with o1(9u).
        if (compareFromStage >= 0)
          if (compareFromStage <= 9)
            if (comparatorPreview == null)
            {
              if (images[9].acy() > CursorCatalog.ecj || images[9].acz() > CursorCatalog.eck)
              {
                comparatorPreview = images[9].z1(9u, CursorCatalog.ecj, CursorCatalog.eck, false);
              }
              else
              {
                comparatorPreview = images[9].o1(9u);
              }
              if (comparatorPreview == null)
              {
                ClearStage(9);
                return false;
              }
            }
      }
      else
      {
        reuseSource = false;
        if (sources[9] == null)
        {
          reuseSource = true;
        }
        if (this.ProcessStageRender(9, width, height, renderState.precise, originX, originY, areaLeft, areaTop, areaRight, areaBottom) == false)
        {
          return false;
        }
      }
      this.SetStageBaseline(fromStage, 9, reuseSource);
      if (toStage == 9)
      {
        return true;
      }
      reuseSource = false;
      if (fromStage <= 10)
      {
        if (stageImages[10] == null && previews[10] == null && sources[10] == null)
        {
          stageImages[10] = PixelSurface.CreateBlank(11u, stageImages[9].acy(), stageImages[9].acz());
          if (!this.HasStageImage(10))
          {
            return false;
          }
          // O2 takes the stage 4 and stage 9 images along with the snapshotted comparatorColumns,
          // the value the panel label calls the count of first-image columns.
          if (stageImages[10].O2(stageImages[4], stageImages[9], renderState.comparatorColumns) == false)
          {
            ClearStage(10);
            return false;
          }
          if (this.ProcessStageFull(10, width, height, previewWidth, previewHeight, renderState.precise, originX, originY, areaLeft, areaTop, areaRight, areaBottom) == false)
          {
            return false;
          }
        }
        else
        {
          ClearStage(10);
          return false;
        }
      }
      else
      {
        reuseSource = false;
        if (sources[10] == null)
        {
          reuseSource = true;
        }
        if (this.ProcessStageRender(10, width, height, renderState.precise, originX, originY, areaLeft, areaTop, areaRight, areaBottom) == false)
        {
          return false;
        }
      }
      this.SetStageBaseline(fromStage, 10, reuseSource);
      if (toStage == 10)
      {
        return true;
      }
      // Only a toStage of 6 to 10 returns above. Any other value that passes the checks reaches
      // this throw after stages 6 to 10 have run.
      throw new InvalidStateFault();
    }
    /// <summary>
    /// Fixed copy of the panel values made by CreateLayerData. The initial grayLevel of 255 remains
    /// only when a skip flag stops the copy.
    /// </summary>
    internal class RenderState
    {
      internal int grayLevel = 255;
      internal uint comparatorColumns = 0;
      internal int dramaIndex = 0;
      internal uint transparency = 0;
      internal int transparencyMode = 0;
      internal bool precise = false;
      internal bool skipFirst = false;
      internal bool skipSecond = false;
      internal bool skipThird = false;
      internal bool extraOption = false;
    }
}
