/// <summary>
/// Open and save dialogs for image files, shared by the whole program through InfoPanel.SyncRoot.
/// Each dialog remembers the folder of the last file picked, as AudioFilePicker does for audio.
/// </summary>
internal sealed class TextPathPicker {
  private System.Windows.Forms.OpenFileDialog openDialog;
  private System.Windows.Forms.SaveFileDialog saveDialog;
  private int saveCounter = 0;
  private string openedFile = string.Empty;
  private string sourceFolder = string.Empty;
  private string savedFile = string.Empty;
  private string targetFolder = string.Empty;
  /// <summary>
  /// Returns the image file the user picked, or an empty string when the dialog is cancelled. Only
  /// .jpg, .jpeg, .png and .bmp names are accepted, checked case-insensitively; any other pick
  /// shows an error and reopens the dialog.
  /// </summary>
  internal string OpenImageFile() {
    System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;

    string fileName = string.Empty;

    // A stale source folder is cleared so later calls start in Documents.
    if (sourceFolder != string.Empty && AppEnvironment.DirectoryExistsSafe(sourceFolder)) {
      openDialog.InitialDirectory = sourceFolder;
    }
    else {
      sourceFolder = string.Empty;
      openDialog.InitialDirectory = AppEnvironment.DocumentsFolderPath;
    }

    openDialog.FileName = string.Empty;

    while (true) {
      result = openDialog.ShowDialog();

      if (result == System.Windows.Forms.DialogResult.OK) {
        fileName = openDialog.FileName;

        if (System.IO.File.Exists(fileName)) {
          if (IsImageName(fileName)) {
            openedFile = fileName;
            sourceFolder = System.IO.Path.GetDirectoryName(openedFile);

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
  /// Returns the name to save an image under, or an empty string when the dialog is cancelled. The
  /// extension of the chosen type (1 jpg, 2 png, 3 bmp) is appended unless the name already ends
  /// with it; an existing file is overwritten only after the user agrees.
  /// </summary>
  internal string SaveImageFile() {
    System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;

    string fileName = string.Empty;
    string extension = string.Empty;

    // The target folder falls back to the source folder, then to Documents.
    if (targetFolder != string.Empty && AppEnvironment.DirectoryExistsSafe(targetFolder)) {
      saveDialog.InitialDirectory = targetFolder;
    }
    else if (sourceFolder != string.Empty && AppEnvironment.DirectoryExistsSafe(sourceFolder)) {
      targetFolder = sourceFolder;
      saveDialog.InitialDirectory = sourceFolder;
    }
    else {
      targetFolder = string.Empty;
      saveDialog.InitialDirectory = AppEnvironment.DocumentsFolderPath;
    }

    // Default names run sketch_0001, sketch_0002 and so on per instance.
    saveCounter += 1;
    saveDialog.FileName = "sketch_" + saveCounter.ToString().PadLeft(4, '0');

    while (true) {
      result = saveDialog.ShowDialog();

      if (result == System.Windows.Forms.DialogResult.OK) {
        fileName = saveDialog.FileName;

        switch (saveDialog.FilterIndex) {
          case 1:
            extension = ".jpg";
            break;
          case 2:
            extension = ".png";
            break;
          case 3:
            extension = ".bmp";
            break;
          default:
            throw (new InvalidStateException());
        }

        if ((fileName.Length <= 4) || (fileName.Substring(fileName.Length - 4, 4).ToLower() != extension)) {
          fileName += extension;
        }

        if (System.IO.File.Exists(fileName)) {
          result = System.Windows.Forms.MessageBox.Show("The choosen file already exists. Are you sure you want to overwrite it ?", "Warning!", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
          if (result != System.Windows.Forms.DialogResult.Yes) {
            // Answering No reopens the dialog so the user can pick another name or cancel.
            continue;
          }
        }

        savedFile = fileName;
        targetFolder = System.IO.Path.GetDirectoryName(savedFile);

        return savedFile;
      }
      else if (result == System.Windows.Forms.DialogResult.Cancel) {
        break;
      }
    }

    savedFile = string.Empty;

    return savedFile;
  }
  /// <summary>
  /// True for names ending in .jpg, .jpeg, .png or .bmp, compared case-insensitively.
  /// </summary>
  internal static bool IsImageName(string fileName) {
    string name = fileName.ToLower();

    return name.EndsWith(".jpg") || name.EndsWith(".jpeg") || name.EndsWith(".png") || name.EndsWith(".bmp");
  }

  // Constructor
  internal TextPathPicker() {
    openDialog = new System.Windows.Forms.OpenFileDialog();
    // With RestoreDirectory false, folder memory is kept in the fields instead.
    openDialog.RestoreDirectory = false;
    openDialog.Filter = "all image files (*.jpg,*.jpeg,*.png,*.bmp)|*.jpg;*.jpeg;*.png;*.bmp|jpeg files (*.jpg,*.jpeg)|*.jpg;*.jpeg|png files (*.png)|*.png|bmp files (*.bmp)|*.bmp";
    openDialog.FilterIndex = 1;
    openDialog.InitialDirectory = AppEnvironment.DocumentsFolderPath;
    openDialog.FileName = string.Empty;

    sourceFolder = AppEnvironment.DocumentsFolderPath;

    saveDialog = new System.Windows.Forms.SaveFileDialog();
    saveDialog.RestoreDirectory = false;
    // The overwrite question is asked by SaveImageFile itself, after the extension may have been
    // appended, so the prompt concerns the name actually returned.
    saveDialog.OverwritePrompt = false;
    saveDialog.Filter = "jpeg files (*.jpg)|*.jpg|png files (*.png)|*.png|bmp files (*.bmp)|*.bmp";
    saveDialog.FilterIndex = 1;
    saveDialog.InitialDirectory = AppEnvironment.DocumentsFolderPath;

    saveDialog.FileName = string.Empty;
  }
}
