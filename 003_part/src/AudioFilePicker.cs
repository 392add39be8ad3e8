/// <summary>
/// Wraps an open-file dialog, a save-file dialog and two folder browsers so the program can pick
/// audio inputs, an mp3 output and their folders. The fields sourceFolder and targetFolder hold the
/// last used locations and are shared by every method. Opening a file or picking a source folder
/// updates sourceFolder, while saving or picking a target updates targetFolder. Whenever the target
/// is null or empty, an existing source folder is copied into it. Each picker re-shows its dialog
/// until it gets a usable choice or Cancel, and returns an empty string on Cancel. ListSourceFiles
/// reads the open dialog's current filter index, so the filter from the last open call also decides
/// which files a folder listing includes.
/// </summary>
internal sealed class AudioFilePicker {
  private System.Windows.Forms.OpenFileDialog openDialog;
  private FolderBrowser sourcePicker;
  private System.Windows.Forms.SaveFileDialog saveDialog;
  private FolderBrowser targetPicker;
  /// <summary>
  /// Incremented once per SaveMp3File call, cancelled calls included, to number the suggested file
  /// name.
  /// </summary>
  private int saveCounter = 0;
  /// <summary>
  /// Full path of the last file accepted by OpenAudioFileWithFilter, or empty after a cancel.
  /// </summary>
  private string openedFile = string.Empty;
  /// <summary>
  /// Starts as the Documents folder. Paths chosen through dialogs end with a backslash, while
  /// SetSourceFolder stores the value as given.
  /// </summary>
  private string sourceFolder = string.Empty;
  /// <summary>
  /// Full path returned by the last SaveMp3File call, or empty after a cancel.
  /// </summary>
  private string savedFile = string.Empty;
  /// <summary>
  /// Empty until a save, a target pick or SetTargetFolder sets it. The save and target pickers
  /// treat empty like null and fall back to sourceFolder.
  /// </summary>
  private string targetFolder = string.Empty;
  /// <summary>
  /// Lists the files in sourceFolder using the open dialog's current FilterIndex, so the extensions
  /// included follow the filter the open dialog last used. The three flags pass straight through to
  /// AppEnvironment.GetFilesByExtension.
  /// </summary>
  internal string[] ListSourceFiles(bool firstOption, bool secondOption, bool thirdOption) {
    return ListAudioFiles(sourceFolder, openDialog.FilterIndex, firstOption, secondOption, thirdOption);
  }
  /// <summary>
  /// Collects the files under path whose extensions match the filter index, in the same 1-based
  /// order as the open dialog's filter string: 1 is all audio, 2 is mp3 only, 3 is .wav and .wave.
  /// A null or empty path, or an index outside 1 to 3, throws.
  /// </summary>
  internal static string[] ListAudioFiles(string path, int filterIndex, bool firstOption, bool secondOption, bool thirdOption) {
    string[] result = null;
    string[] waveFiles = null;
    string[] wavFiles = null;
    string[] mp3Files = null;
    int wavCount = 0;
    int waveCount = 0;
    int mp3Count = 0;
    int totalCount = 0;
    int filterCase = 0;

    if (path == null) {
      throw (new InvalidArgumentException());
    }

    if (path == string.Empty) {
      throw (new InvalidArgumentException());
    }

    if (filterIndex < 1) {
      throw (new InvalidArgumentException());
    }

    if (filterIndex > 3) {
      throw (new InvalidArgumentException());
    }

    filterCase = filterIndex;

    // Shifts to a zero-based case number, so index 3 becomes case 2.
    filterCase -= 1;

    switch (filterCase) {
      case 0:
        // Filter CASE 1: Include .mp3
        mp3Files = AppEnvironment.GetFilesByExtension(path, ".mp3", firstOption, secondOption, thirdOption);
        mp3Count = mp3Files.Length;

        // Include .wave
        waveFiles = AppEnvironment.GetFilesByExtension(path, ".wave", firstOption, secondOption, thirdOption);
        waveCount = waveFiles.Length;

        // Include .wav
        wavFiles = AppEnvironment.GetFilesByExtension(path, ".wav", firstOption, secondOption, thirdOption);
        wavCount = wavFiles.Length;

        // The lists are joined in a fixed order, mp3 then .wave then .wav. With 2 mp3, 1 .wave and
        // 3 .wav files the array has 6 slots, the .wave copy starts at 2 and the .wav copy at 3.
        totalCount = mp3Count + wavCount + waveCount;
        result = (new string[totalCount]);

        // Empty arrays are skipped, since copying them would add nothing.
        if (mp3Count > 0) {
          mp3Files.CopyTo(result, 0);
          mp3Files = null;
        }

        if (waveCount > 0) {
          waveFiles.CopyTo(result, mp3Count);
          waveFiles = null;
        }

        if (wavCount > 0) {
          wavFiles.CopyTo(result, mp3Count + waveCount);
          wavFiles = null;
        }

        break;
      case 1:
        // Filter CASE 2: Include .mp3
        result = AppEnvironment.GetFilesByExtension(path, ".mp3", firstOption, secondOption, thirdOption);
        totalCount = result.Length;

        break;
      case 2:
        // Filter CASE 3: Include .wave
        waveFiles = AppEnvironment.GetFilesByExtension(path, ".wave", firstOption, secondOption, thirdOption);
        waveCount = waveFiles.Length;

        // Include .wav
        wavFiles = AppEnvironment.GetFilesByExtension(path, ".wav", firstOption, secondOption, thirdOption);
        wavCount = wavFiles.Length;

        totalCount = wavCount + waveCount;
        result = (new string[totalCount]);

        if (waveCount > 0) {
          waveFiles.CopyTo(result, 0);
          waveFiles = null;
        }

        if (wavCount > 0) {
          wavFiles.CopyTo(result, waveCount);
          wavFiles = null;
        }

        break;
      // Not reachable for indexes that passed the range checks above.
      default:
        throw (new InvalidStateException());
    }

    // Sorts with the invariant culture. If that throws, it falls back to the default comparer, and
    // if that also throws the joined order is returned unsorted.
    try {
      System.Array.Sort<string>(result, System.StringComparer.InvariantCulture);
    }
    catch (System.Exception) {
      try {
        System.Array.Sort<string>(result);
      }
      catch (System.Exception) {
      }
    }

    return result;
  }
  /// <summary>
  /// Treats path as a file path and makes sure its containing folder exists, creating it if needed.
  /// For C:/music/out.mp3 the slashes become backslashes and the folder checked is C:\music\.
  /// Returns false for null, empty or separator-free input, for a failed creation and for any
  /// exception, instead of throwing.
  /// </summary>
  internal static bool EnsureDirectoryExists(string path) {
    System.IO.DirectoryInfo directoryInfo = null;

    string folder = string.Empty;

    if (path == null) {
      return false;
    }

    if (path == string.Empty) {
      return false;
    }

    folder = path.Replace("/", "\\");

    if (folder.LastIndexOf("\\") == (-1)) {
      return false;
    }

    // Passing path (excluding file name)
    folder = folder.Substring(0, folder.LastIndexOf("\\") + 1);

    try {
      if (AppEnvironment.DirectoryExistsSafe(folder)) {
        folder = null;

        return true;
      }
      directoryInfo = System.IO.Directory.CreateDirectory(folder);
      if (directoryInfo == null) {
        return false;
      }
      return true;
    }
    catch (System.Exception) {
      return false;
    }
  }
  /// <summary>
  /// Shows the save dialog for an mp3 file and returns the chosen full path, or an empty string on
  /// Cancel. The dialog starts in the target folder if that still exists. Otherwise it starts in an
  /// existing source folder, which also becomes the target, and otherwise in Documents; a target
  /// that no longer exists is reset to empty.
  /// </summary>
  internal string SaveMp3File() {
    System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;

    string fileName = string.Empty;
    if (targetFolder == null) {
      if (sourceFolder == null) {
        saveDialog.InitialDirectory = AppEnvironment.DocumentsFolderPath;
      }
      else {
        if (sourceFolder == string.Empty) {
          saveDialog.InitialDirectory = AppEnvironment.DocumentsFolderPath;
        }
        else {
          if (AppEnvironment.DirectoryExistsSafe(sourceFolder)) {
            targetFolder = sourceFolder;
            saveDialog.InitialDirectory = sourceFolder;
          }
          else {
            targetFolder = string.Empty;
            saveDialog.InitialDirectory = AppEnvironment.DocumentsFolderPath;
          }
        }
      }
    }
    else {
      if (targetFolder == string.Empty) {
        if (sourceFolder == null) {
          saveDialog.InitialDirectory = AppEnvironment.DocumentsFolderPath;
        }
        else {
          if (sourceFolder == string.Empty) {
            saveDialog.InitialDirectory = AppEnvironment.DocumentsFolderPath;
          }
          else {
            if (AppEnvironment.DirectoryExistsSafe(sourceFolder)) {
              targetFolder = sourceFolder;
              saveDialog.InitialDirectory = sourceFolder;
            }
            else {
              targetFolder = string.Empty;
              saveDialog.InitialDirectory = AppEnvironment.DocumentsFolderPath;
            }
          }
        }
      }
      else {
        if (AppEnvironment.DirectoryExistsSafe(targetFolder)) {
          saveDialog.InitialDirectory = targetFolder;
        }
        else {
          targetFolder = string.Empty;
          saveDialog.InitialDirectory = AppEnvironment.DocumentsFolderPath;
        }
      }
    }

    saveCounter += 1;
    // The suggested name counts up per call: the first call offers audio_mp3_0001 and the twelfth
    // offers audio_mp3_0012. Values past 9999 just grow beyond four digits.
    saveDialog.FileName = "audio_mp3_" + saveCounter.ToString().PadLeft(4, '0');

    // Dialog results other than OK and Cancel fall through and show the dialog again.
    while (true) {
      result = saveDialog.ShowDialog();

      if (result == System.Windows.Forms.DialogResult.OK) {
        fileName = saveDialog.FileName;

        switch (saveDialog.FilterIndex) {
          case 0:
            throw (new InvalidStateException());
          case 1:
            // Appends .mp3 when it is missing, comparing without regard to case: "track" becomes
            // "track.mp3", while "Song.MP3" is kept as it is. A name of four characters or fewer
            // always gets the extension.
            if ((fileName.Length <= 4) || (fileName.Substring(fileName.Length - 4, 4).ToLower() != ".mp3")) {
              fileName += ".mp3";
            }
            break;
          default:
            throw (new InvalidStateException());
        }

        // The constructor turns off the dialog's own OverwritePrompt, so this message box is the
        // only overwrite check. Answering No reopens the save dialog rather than cancelling.
        if (System.IO.File.Exists(fileName)) {
          result = System.Windows.Forms.MessageBox.Show("The choosen file already exists. Are you sure you want to overwrite it ?", "Warning!", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
          if (result != System.Windows.Forms.DialogResult.Yes) {
            continue;
          }
          else {
            savedFile = fileName;
            // Stores the saved file's folder, with a trailing backslash, as the new target:
            // D:\out\a.mp3 gives D:\out\. Later saves and target picks then start there.
            targetFolder = savedFile.Substring(0, savedFile.Replace('/', '\\').LastIndexOf('\\')) + "\\";

            return savedFile;
          }
        }
        else {
          savedFile = fileName;
          targetFolder = savedFile.Substring(0, savedFile.Replace('/', '\\').LastIndexOf('\\')) + "\\";
          return savedFile;
        }
      }
      else if (result == System.Windows.Forms.DialogResult.Cancel) {
        break;
      }
    }

    savedFile = string.Empty;

    return savedFile;
  }
  /// <summary>
  /// Uses whatever filter index the open dialog holds now, which is 1 (all audio) until it is
  /// changed.
  /// </summary>
  internal string OpenAudioFile() {
    return OpenAudioFileWithFilter(openDialog.FilterIndex);
  }
  /// <summary>
  /// Shows the open dialog with the given 1-based filter and returns the accepted file's full path,
  /// or an empty string on Cancel. Setting FilterIndex here also fixes the filter that
  /// ListSourceFiles uses afterwards.
  /// </summary>
  internal string OpenAudioFileWithFilter(int filterIndex) {
    System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;

    string fileName = string.Empty;

    if (filterIndex < 1) {
      throw (new InvalidArgumentException());
    }

    if (filterIndex > 3) {
      throw (new InvalidArgumentException());
    }

    openDialog.FilterIndex = filterIndex;

    // A source folder that no longer exists is cleared to empty, and the dialog starts in
    // Documents.
    if (sourceFolder == null) {
      openDialog.InitialDirectory = AppEnvironment.DocumentsFolderPath;
    }
    else {
      if (sourceFolder == string.Empty) {
        openDialog.InitialDirectory = AppEnvironment.DocumentsFolderPath;
      }
      else {
        if (AppEnvironment.DirectoryExistsSafe(sourceFolder)) {
          openDialog.InitialDirectory = sourceFolder;
        }
        else {
          sourceFolder = string.Empty;
          openDialog.InitialDirectory = AppEnvironment.DocumentsFolderPath;
        }
      }
    }

    // Clears any earlier name so the dialog opens without a preselected file.
    openDialog.FileName = string.Empty;

    while (true) {
      result = openDialog.ShowDialog();

      if (result == System.Windows.Forms.DialogResult.OK) {
        fileName = openDialog.FileName;

        if (System.IO.File.Exists(fileName)) {

          // Accepts .mp3, .wave and .wav without regard to case, whichever filter is active. The
          // length checks require at least one character before the extension, so a bare ".mp3" is
          // rejected. A rejected or missing file shows an error and the dialog reopens.
          if (((fileName.Length > 4)&&(fileName.Substring(fileName.Length - 4, 4).ToLower() == ".mp3"))||((fileName.Length > 5)&&(fileName.Substring(fileName.Length - 5, 5).ToLower() == ".wave")) || ((fileName.Length > 4)&&(fileName.Substring(fileName.Length - 4, 4).ToLower() == ".wav")))
          {
            openedFile = fileName;
            // Remembers the file's folder, with a trailing backslash, as the next source folder.
            sourceFolder = openedFile.Substring(0, openedFile.Replace('/', '\\').LastIndexOf('\\')) + "\\";

            return openedFile;
          }
          else {
            System.Windows.Forms.MessageBox.Show("There was a problem selecting the file to open, as the selected extension does not correspond to one of the accepted ones!", "Error!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
          }
        }
        else {
          System.Windows.Forms.MessageBox.Show("There was a problem selecting the file to open, as it does not exist!", "Error!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }
      }
      else if (result == System.Windows.Forms.DialogResult.Cancel) {
        break;
      }
    }

    openedFile = string.Empty;

    return openedFile;
  }
  /// <summary>
  /// Lets the user browse for the output folder, starting where SaveMp3File would start, and
  /// returns it with a trailing backslash, or an empty string on Cancel. Choosing the start path
  /// can already change targetFolder, even if the user then cancels.
  /// </summary>
  internal string PickTargetFolder() {
    System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;

    if (targetFolder == null) {
      if (sourceFolder == null) {
        targetPicker.SetSelectedPath(AppEnvironment.DocumentsFolderPath);
      }
      else {
        if (sourceFolder == string.Empty) {
          targetPicker.SetSelectedPath(AppEnvironment.DocumentsFolderPath);
        }
        else {
          if (AppEnvironment.DirectoryExistsSafe(sourceFolder)) {
            targetFolder = sourceFolder;
            targetPicker.SetSelectedPath(sourceFolder);
          }
          else {
            targetFolder = string.Empty;
            targetPicker.SetSelectedPath(AppEnvironment.DocumentsFolderPath);
          }
        }
      }
    }
    else {
      if (targetFolder == string.Empty) {
        if (sourceFolder == null) {
          targetPicker.SetSelectedPath(AppEnvironment.DocumentsFolderPath);
        }
        else {
          if (sourceFolder == string.Empty) {
            targetPicker.SetSelectedPath(AppEnvironment.DocumentsFolderPath);
          }
          else {
            if (AppEnvironment.DirectoryExistsSafe(sourceFolder)) {
              targetFolder = sourceFolder;
              targetPicker.SetSelectedPath(sourceFolder);
            }
            else {
              targetFolder = string.Empty;
              targetPicker.SetSelectedPath(AppEnvironment.DocumentsFolderPath);
            }
          }
        }
      }
      else {
        if (AppEnvironment.DirectoryExistsSafe(targetFolder)) {
          targetPicker.SetSelectedPath(targetFolder);
        }
        else {
          targetFolder = string.Empty;
          targetPicker.SetSelectedPath(AppEnvironment.DocumentsFolderPath);
        }
      }
    }

    while (true) {
      result = targetPicker.ShowDialog2();

      if (result == System.Windows.Forms.DialogResult.OK) {
        // A selection that does not exist shows an error and reopens the browser instead of
        // returning.
        if (AppEnvironment.DirectoryExistsSafe(targetPicker.GetSelectedPath())) {
          targetFolder = targetPicker.GetSelectedPath();

          // Add: then '\'
          if (targetFolder.Replace('/', '\\').EndsWith("\\") == false) {
            targetFolder += "\\";
          }

          return targetFolder;
        }
        else {
          System.Windows.Forms.MessageBox.Show("There was a problem selecting the target folder, as the selected one does not exist!", "Error!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }
      }
      else if (result == System.Windows.Forms.DialogResult.Cancel) {
        break;
      }
    }

    return string.Empty;
  }
  /// <summary>
  /// Null or empty input throws. A path that does not exist is ignored without error and the old
  /// source folder is kept. No trailing backslash is added.
  /// </summary>
  internal void SetSourceFolder(string folder) {
    if (folder == null) {
      throw (new InvalidArgumentException());
    }

    if (folder == string.Empty) {
      throw (new InvalidArgumentException());
    }

    if (AppEnvironment.DirectoryExistsSafe(folder)) {
      sourceFolder = folder;
    }
  }
  /// <summary>
  /// Same rules as SetSourceFolder, applied to the target folder.
  /// </summary>
  internal void SetTargetFolder(string folder) {
    if (folder == null) {
      throw (new InvalidArgumentException());
    }

    if (folder == string.Empty) {
      throw (new InvalidArgumentException());
    }

    if (AppEnvironment.DirectoryExistsSafe(folder)) {
      targetFolder = folder;
    }
  }
  /// <summary>
  /// Returns the target folder, filling a null or empty one from an existing source folder, or else
  /// from Documents. An already set target is returned without checking that it still exists.
  /// </summary>
  internal string GetTargetFolder() {
    if (targetFolder == null) {
      if (sourceFolder == null) {
        targetFolder = AppEnvironment.DocumentsFolderPath;
      }
      else {
        if (sourceFolder == string.Empty) {
          targetFolder = AppEnvironment.DocumentsFolderPath;
        }
        else {
          if (AppEnvironment.DirectoryExistsSafe(sourceFolder)) {
            targetFolder = sourceFolder;
          }
          else {
            targetFolder = AppEnvironment.DocumentsFolderPath;
          }
        }
      }
    }
    else {
      if (targetFolder == string.Empty) {
        if (sourceFolder == null) {
          targetFolder = AppEnvironment.DocumentsFolderPath;
        }
        else {
          if (sourceFolder == string.Empty) {
            targetFolder = AppEnvironment.DocumentsFolderPath;
          }
          else {
            if (AppEnvironment.DirectoryExistsSafe(sourceFolder)) {
              targetFolder = sourceFolder;
            }
            else {
              targetFolder = AppEnvironment.DocumentsFolderPath;
            }
          }
        }
      }
    }

    return targetFolder;
  }
  /// <summary>
  /// Works like GetTargetFolder with the roles swapped: a null or empty source is filled from an
  /// existing target, or else from Documents.
  /// </summary>
  internal string GetSourceFolder() {
    if (sourceFolder == null) {
      if (targetFolder == null) {
        sourceFolder = AppEnvironment.DocumentsFolderPath;
      }
      else {
        if (targetFolder == string.Empty) {
          sourceFolder = AppEnvironment.DocumentsFolderPath;
        }
        else {
          if (AppEnvironment.DirectoryExistsSafe(targetFolder)) {
            sourceFolder = targetFolder;
          }
          else {
            sourceFolder = AppEnvironment.DocumentsFolderPath;
          }
        }
      }
    }
    else {
      if (sourceFolder == string.Empty) {
        if (targetFolder == null) {
          sourceFolder = AppEnvironment.DocumentsFolderPath;
        }
        else {
          if (targetFolder == string.Empty) {
            sourceFolder = AppEnvironment.DocumentsFolderPath;
          }
          else {
            if (AppEnvironment.DirectoryExistsSafe(targetFolder)) {
              sourceFolder = targetFolder;
            }
            else {
              sourceFolder = AppEnvironment.DocumentsFolderPath;
            }
          }
        }
      }
    }

    return sourceFolder;
  }
  /// <summary>
  /// Browses for the folder to read audio files from. On OK with an existing folder it stores the
  /// folder and returns it with a trailing backslash. A stored source that no longer exists is
  /// replaced by Documents before the browser opens. Cancel returns an empty string and leaves
  /// sourceFolder as it was just before the dialog.
  /// </summary>
  internal string PickSourceFolder() {
    System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;

    if (sourceFolder == null) {
      sourcePicker.SetSelectedPath(AppEnvironment.DocumentsFolderPath);
    }
    else {
      if (sourceFolder == string.Empty) {
        sourcePicker.SetSelectedPath(AppEnvironment.DocumentsFolderPath);
      }
      else {
        if (AppEnvironment.DirectoryExistsSafe(sourceFolder)) {
          sourcePicker.SetSelectedPath(sourceFolder);
        }
        else {
          sourceFolder = AppEnvironment.DocumentsFolderPath;
          sourcePicker.SetSelectedPath(AppEnvironment.DocumentsFolderPath);
        }
      }
    }

    while (true) {
      result = sourcePicker.ShowDialog2();

      if (result == System.Windows.Forms.DialogResult.OK) {
        if (AppEnvironment.DirectoryExistsSafe(sourcePicker.GetSelectedPath())) {
          sourceFolder = sourcePicker.GetSelectedPath();

          // Add: then '\'
          if (sourceFolder.Replace('/', '\\').EndsWith("\\") == false) {
            sourceFolder += "\\";
          }

          return sourceFolder;
        }
        else {
          System.Windows.Forms.MessageBox.Show("There was a problem selecting the source folder, as the selected one does not exist!", "Error!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }
      }
      else if (result == System.Windows.Forms.DialogResult.Cancel) {
        break;
      }
    }

    return string.Empty;
  }

  // Constructor
  internal AudioFilePicker() {
    openDialog = new System.Windows.Forms.OpenFileDialog();
    openDialog.RestoreDirectory = false;
    // The order of these three entries sets the 1-based indexes that ListAudioFiles and
    // OpenAudioFileWithFilter accept: 1 is all audio, 2 is mp3, 3 is wave.
    openDialog.Filter = "all audio files (*.mp3,*.wav,*.wave)|*.mp3;*.wav;*.wave|mp3 files (*.mp3)|*.mp3|wave files (*.wav,*.wav)|*.wav;*.wave";
    openDialog.FilterIndex = 1;
    openDialog.InitialDirectory = AppEnvironment.DocumentsFolderPath;
    openDialog.FileName = string.Empty;

    sourcePicker = new FolderBrowser("Source folder picker", string.Empty);
    // The source starts at Documents while the target stays empty, so the first save or target
    // pick starts in Documents through the fallback to the source folder.
    sourceFolder = AppEnvironment.DocumentsFolderPath;

    saveDialog = new System.Windows.Forms.SaveFileDialog();
    saveDialog.RestoreDirectory = false;
    // SaveMp3File asks about overwriting with its own message box instead.
    saveDialog.OverwritePrompt = false;
    saveDialog.Filter = "mp3 files (*.mp3)|*.mp3";
    // The filter has one entry, so this index selects it; SaveMp3File accepts only
    // FilterIndex 1 and throws on any other value it reads back.
    saveDialog.FilterIndex = 1;
    saveDialog.InitialDirectory = AppEnvironment.DocumentsFolderPath;

    saveDialog.FileName = string.Empty;

    targetPicker = new FolderBrowser("Target folder picker", string.Empty);
  }
}
