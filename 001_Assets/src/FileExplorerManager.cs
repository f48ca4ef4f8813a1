/*
 * Opens desktop file, folder and save dialogs, plus a gallery picker, and hands the chosen path
 * and file bytes to caller callbacks. A SystemExplorerSettings value is mapped to a set of
 * ExtensionFilter objects built from the undotted extension arrays. The dialog then opens
 * asynchronously, and the first chosen path is either returned as is or read into bytes by
 * GatherDataForSuccessLoadCallback. The static Is* helpers check a file's extension against the
 * dotted arrays. One instance is kept in Instance, and ShowedFileExplorer is raised while the save
 * dialog runs and cleared when it or the gallery picker closes.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using SFB;
using SimpleFileBrowser;
using UnityEngine;

/// <summary>
/// Объект, который открывает системный файловый менеджер(файловый эксплорер) и передает из него
/// данные о выбранном файле ( путь к файлу и массив байтов с контентом файла ).
/// </summary>
public class FileExplorerManager : MonoBehaviour {
    /// <summary>
    /// Dotted extensions, compared by the Is* checks below against "." plus a lowercased extension;
    /// the *_SYSTEM arrays further down hold the same kinds without the dot and feed the dialog
    /// filters.
    /// </summary>
    public static readonly string[] SOUNDS_EXTENSION = {".mp3", ".wav"};
    public static readonly string[] JPEGS_EXTENSION = {".jpeg", ".jpg"};
    public static readonly string[] IMAGES_EXTENSION = {".jpeg", ".jpg", ".png"};
    public static readonly string[] DOCUMENT_EXTENSIONS = {".pdf"};
    public static readonly string[] VIDEO_EXTENSION = {".mp4", ".webm", ".vp8", ".ogv", ".m4v", ".mpeg", ".mov"};

    /// <summary>
    /// Written out by hand rather than derived, so adding a type to IMAGES_EXTENSION or
    /// VIDEO_EXTENSION does not change this list.
    /// </summary>
    public static readonly string[] IMAGES_AND_VIDEO_EXTENSION =
        {".jpeg", ".jpg", ".png", ".mp4", ".webm", ".vp8", ".ogv", ".m4v", ".mpeg", ".mov"};

    public static readonly string PNG_EXTENSION = ".png";
    public static readonly string MP3_EXTENSION = ".mp3";
    public static readonly string CSV_EXTENSION = ".csv";

    /// <summary>
    /// Undotted forms, used to build the ExtensionFilter instances below.
    /// </summary>
    public static readonly string[] IMAGES_EXTENSION_SYSTEM = {"jpeg", "jpg", "png"};
    public static readonly string[] SOUNDS_EXTENSION_SYSTEM = {"mp3", "wav"};
    public static readonly string[] VIDEO_EXTENSION_SYSTEM = {"mp4", "webm", "vp8", "ogv", "m4v", "mpeg", "mov"};
    public static readonly string[] NCL_ARCHIVE_REPORT_EXTENSIONS = {"clrep", "clsrep"};
    public static readonly string[] CSV_FILES_EXTENSIONS ={"csv"};
    public static readonly string[] DOCUMENT_FILE_EXTENSIONS ={"pdf"};

    /// <summary>
    /// Static initializers run in textual order, so this array must stay below the arrays it
    /// combines; moved above them, Union would receive null. Union keeps first-seen order and drops
    /// repeats, giving jpeg, jpg, png, mp4, webm, vp8, ogv, m4v, mpeg, mov.
    /// </summary>
    public static readonly string[] IMAGES_AND_VIDEO_EXTENSIONS_SYSTEM =
        IMAGES_EXTENSION_SYSTEM.Union(VIDEO_EXTENSION_SYSTEM).ToArray();

    /// <summary>
    /// Same as VIDEO_EXTENSION_SYSTEM without ogv and mpeg.
    /// </summary>
    public static readonly string[] VIDEO_EXTENSIONS_SYSTEM_FOR_NEWCL = { "mp4", "webm", "vp8", "m4v", "mov" };

    /// <summary>
    /// Ten entries: the three image, two sound and five video extensions above, in that order; it
    /// depends on initialization order just as the combined array above does.
    /// </summary>
    public static readonly string[] VIDEO_IMAGE_SOUND_EXTENSIONS_SYSTEM_FOR_NEWCL = IMAGES_EXTENSION_SYSTEM.Union(SOUNDS_EXTENSION_SYSTEM).Union(VIDEO_EXTENSIONS_SYSTEM_FOR_NEWCL).ToArray();

    /// <summary>
    /// Each filter pairs a label with an extension array; the labels are constants declared at the
    /// bottom of the class, which works because const values do not depend on initialization order.
    /// </summary>
    private readonly ExtensionFilter IMAGES_EXTENSION_SYSTEM_WITH_TEXT =
        new ExtensionFilter(IMAGE_FILES_FILTER_TEXT, IMAGES_EXTENSION_SYSTEM);

    private readonly ExtensionFilter SOUNDS_EXTENSION_SYSTEM_WITH_TEXT =
        new ExtensionFilter(SOUND_FILES_FILTER_TEXT, SOUNDS_EXTENSION_SYSTEM);

    private readonly ExtensionFilter VIDEO_EXTENSION_SYSTEM_WITH_TEXT =
        new ExtensionFilter(VIDEO_FILES_FILTER_TEXT, VIDEO_EXTENSION_SYSTEM);

    private readonly ExtensionFilter IMAGE_VIDEO_EXTENSION_SYSTEM_WITH_TEXT =
        new ExtensionFilter(IMAGE_AND_VIDEO_FILES_FILTER_TEXT, IMAGES_AND_VIDEO_EXTENSIONS_SYSTEM);

    /// <summary>
    /// Shares the Video Files label with VIDEO_EXTENSION_SYSTEM_WITH_TEXT but lists fewer
    /// extensions, so the two can look identical in a dialog.
    /// </summary>
    private readonly ExtensionFilter VIDEO_EXTENSION_SYSTEM_FOR_NEWCL_WITH_TEXT =
        new ExtensionFilter(VIDEO_FILES_FILTER_TEXT, VIDEO_EXTENSIONS_SYSTEM_FOR_NEWCL);

    private readonly ExtensionFilter IMAGE_SOUND_VIDEO_EXTENSION_SYSTEM_FOR_NEWCL_WITH_TEXT =
        new ExtensionFilter(ALL_FILES_FILTER_TEXT, VIDEO_IMAGE_SOUND_EXTENSIONS_SYSTEM_FOR_NEWCL);

    private readonly ExtensionFilter NCL_ARCHIVE_REPORT_EXTENSION_FILTER = new ExtensionFilter(
        NCL_ARCHIVE_REPORT_TEXT, NCL_ARCHIVE_REPORT_EXTENSIONS);
    
    private readonly ExtensionFilter CSV_FILES_EXTENSION_FILTER = new ExtensionFilter(
        CSV_FILES_FILTER_TEXT, CSV_FILES_EXTENSIONS);
    
    private readonly ExtensionFilter DOCUMENT_FILES_EXTENSION_FILTER = new ExtensionFilter(
        DOCUMENTS_FILTER_TEXT, DOCUMENT_FILE_EXTENSIONS);

    public enum ExplorerSettings {
        ShowOnlyImages,
        ShowOnlyVideo,
        ShowAll
    }

    public enum SystemExplorerSettings {
        OnlyImages,
        OnlyVideo,
        OnlySound,
        ImageAndVideo,
        OnlyVideoNCL,
        MediaForNCL,
        FileReportsNCL,
        CSVFiles,
        Documents
    }

    
    /// <summary>
    /// Assigned in Awake; null until the first instance wakes.
    /// </summary>
    public static FileExplorerManager Instance { get; private set; }
    /// <summary>
    /// Является ли файл - видео
    /// </summary>
    public static bool IsVideoFile(string file) {
        // Prefixes a dot to the lowercased result of GetExtension before the lookup, so an
        // extension returned as "MP4" matches ".mp4"; the checks below follow the same pattern.
        return VIDEO_EXTENSION.Contains("." + PictureRepository.GetExtension(file).ToLower());
    }

    /// <summary>
    /// Является ли файл - изображением
    /// </summary>
    public static bool IsImageFile(string file) {
        return IMAGES_EXTENSION.Contains("." + PictureRepository.GetExtension(file).ToLower());
    }

    /// <summary>
    /// Является ли файл - аудиофайлом
    /// </summary>
    public static bool IsSoundFile(string file) {
        return SOUNDS_EXTENSION.Contains("." + PictureRepository.GetExtension(file).ToLower());
    }

    /// <summary>
    /// Is document file.
    /// </summary>
    /// <returns><c>true</c>, if document file was ised, <c>false</c> otherwise.</returns>
    /// <param name="file">File.</param>
    public static bool IsDocumentFile(string file) {
        return DOCUMENT_EXTENSIONS.Contains("." + PictureRepository.GetExtension(file).ToLower());
    }
    
    /// <summary>
    /// Является ли jpeg-файлом
    /// </summary>
    public static bool IsJpeg(string file) {
        return JPEGS_EXTENSION.Contains("." + PictureRepository.GetExtension(file).ToLower());
    }

    /// <summary>
    /// Является ли png-файлом
    /// </summary>
    public static bool IsPNG(string file) {
        return "." + PictureRepository.GetExtension(file).ToLower() == PNG_EXTENSION;
    }

    /// <summary>
    /// Является ли mp3-файлом
    /// </summary>
    public static bool IsMP3(string file) {
        return "." + PictureRepository.GetExtension(file).ToLower() == MP3_EXTENSION;
    }

    /// <summary>
    /// Создает имя из точного времени ( чтоб не было совпадений в именах ).
    /// и расширения браемого из файла( чтоб сохранить информацию о том, что это за файл - аудио или изображение или видео).
    /// </summary>
    public static string CreateDateFilename(string inputFilename) {
        // Builds the name from a fourteen-digit local timestamp, immediately followed by a random
        // integer with no separator, then a dot and the extension taken from the input name.
        return String.Format("{0:yyyyMMddHHmmss}{1}.{2}", DateTime.Now, Int32Extension.GetRandomInt(),
            PictureRepository.GetExtension(inputFilename));
    }

    /// <summary>
    /// Выбор расширения по запрошенной настройки для системного файлового эксплорера
    /// </summary>
    private ExtensionFilter[] ChooseExtensionBySettingsInSystemExplorer(SystemExplorerSettings settings) {
        // Multi-type settings put the combined filter first and then its single-type parts, so the
        // dialog can narrow the list. The default branch runs only for values outside the enum,
        // such as a cast integer, and returns the same filters as ImageAndVideo.
        switch (settings) {
            case SystemExplorerSettings.OnlyImages:
                return new[] {IMAGES_EXTENSION_SYSTEM_WITH_TEXT};
            case SystemExplorerSettings.OnlyVideo:
                return new[] {VIDEO_EXTENSION_SYSTEM_WITH_TEXT};
            case SystemExplorerSettings.ImageAndVideo:
                return new[] {IMAGE_VIDEO_EXTENSION_SYSTEM_WITH_TEXT, IMAGES_EXTENSION_SYSTEM_WITH_TEXT, VIDEO_EXTENSION_SYSTEM_WITH_TEXT};
            case SystemExplorerSettings.OnlySound:
                return new[] {SOUNDS_EXTENSION_SYSTEM_WITH_TEXT};
            case SystemExplorerSettings.OnlyVideoNCL:
                return new[] {VIDEO_EXTENSION_SYSTEM_FOR_NEWCL_WITH_TEXT};
            case SystemExplorerSettings.MediaForNCL:
                return new[] {IMAGE_SOUND_VIDEO_EXTENSION_SYSTEM_FOR_NEWCL_WITH_TEXT, IMAGES_EXTENSION_SYSTEM_WITH_TEXT, SOUNDS_EXTENSION_SYSTEM_WITH_TEXT, VIDEO_EXTENSION_SYSTEM_FOR_NEWCL_WITH_TEXT};
            case SystemExplorerSettings.FileReportsNCL:
                return new[] {NCL_ARCHIVE_REPORT_EXTENSION_FILTER};
            case SystemExplorerSettings.CSVFiles:
                return new[] {CSV_FILES_EXTENSION_FILTER};
            case SystemExplorerSettings.Documents:
                return new[] {DOCUMENT_FILES_EXTENSION_FILTER};
            default:
                return new[] {IMAGE_VIDEO_EXTENSION_SYSTEM_WITH_TEXT, IMAGES_EXTENSION_SYSTEM_WITH_TEXT, VIDEO_EXTENSION_SYSTEM_WITH_TEXT};
        }
    }
    
    /// <summary>
    /// Было ли произведено открытие файлового эксплорера? 
    /// </summary>
    public bool ShowedFileExplorer { get; private set; }

    /// <summary>
    /// Keeps the first instance and destroys later duplicates, unless PreloaderContent.outOfAccount
    /// is true; in that case the newer instance takes over Instance and the older one is not
    /// destroyed here.
    /// </summary>
    private void Awake() {
        if (Instance == null) {
            Instance = this;
        } else {
            if (!PreloaderContent.outOfAccount) {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }
    }

    private void Start() {
        // Registers AudioManager.ClickSound with the SimpleFileBrowser dialog, which the save flow
        // uses.
        FileBrowser.SetOnClickSound(AudioManager.ClickSound);
    }

    public const string OPEN_SYSTEM_EXPLORER_TEXT = "Open File";

    /// <summary>
    /// Открытие папки на локальном устройстве
    /// </summary>
    public void OpenDirectory(string title, string directory) {
        StandaloneFileBrowser.OpenFilePanel(title, directory, "", false);
    }

    /// <summary>
    /// Запуск системного файлового эксплорера и выбор файла в дефолтной папке
    /// </summary>
    public void ShowSystemFolderExplorerInDefaultDir(Action<string, byte[], bool> successLoad,
        SystemExplorerSettings systemExplorerSettings) {
        // An empty directory string is passed as the starting folder.
        ShowSystemFolderExplorerInTargetDir(successLoad, systemExplorerSettings, "");
    }

    /// <summary>
    /// Запуск системного файлового эксплорера и выбор файла в целевой папке
    /// </summary>
    public void ShowSystemFolderExplorerInTargetDir(Action<string, byte[], bool> successLoad,
        SystemExplorerSettings systemExplorerSettings, string targetDir) {
       ShowSystemFolderExplorer(successLoad, systemExplorerSettings, targetDir);
    }

    /// <summary>
    /// Запуск системного файлового эксплорера
    /// </summary>
    public void ShowSystemFolderExplorer(Action<string, byte[], bool> successLoad,
        SystemExplorerSettings systemExplorerSettings, string directory) {
        
        // With multiselect false, at most one path comes back. A cancelled dialog yields an empty
        // array, and then successLoad is never called, so callers receive no signal for a cancel.
        var extensions = ChooseExtensionBySettingsInSystemExplorer(systemExplorerSettings);
        StandaloneFileBrowser.OpenFilePanelAsync(OPEN_SYSTEM_EXPLORER_TEXT, directory, extensions, false,
            paths => {
                if(paths.Length == 0)
                    return;
                
                GatherDataForSuccessLoadCallback(paths[0], successLoad);
            });
    }

    /// <summary>
    /// Выбор файла в дефолтной папке
    /// </summary>
    /// <param name="successChoose">Колбэк, сохраняющий путь к выбранному файлу</param>
    /// <param name="systemExplorerSettings">Отображаемые расширения</param>
    public void ChooseFileInDefaultDir(Action<string, bool> successChoose, SystemExplorerSettings systemExplorerSettings) {
        ChooseFile(successChoose, systemExplorerSettings, "");
    }

    /// <summary>
    /// Выбор файла в целевой(targetDir) папке
    /// </summary>
    /// <param name="successChoose">Колбэк, сохраняющий путь к выбранному файлу</param>
    /// <param name="systemExplorerSettings">Отображаемые расширения</param>
    /// <param name="directory">Папка файлового менеджера</param>
    private void ChooseFile(Action<string, bool> successChoose, SystemExplorerSettings systemExplorerSettings, string directory) {
        var extensions = ChooseExtensionBySettingsInSystemExplorer(systemExplorerSettings);
        StandaloneFileBrowser.OpenFilePanelAsync(OPEN_SYSTEM_EXPLORER_TEXT, directory, extensions, false,
            paths => {
                if(paths.Length == 0)
                    return;

                // Only the path is passed, always with true; the file is not read here.
                successChoose(paths[0], true);
            });
    }

    /// <summary>
    /// A localization key, not display text; ChooseFolder resolves it for the dialog title.
    /// </summary>
    public const string CHOOSE_FOLDER_FOR_SAVING_FILES_LABEL = "interface_label_1250";
    public void ChooseFolder(Action<bool, string[]> callback) {
        StandaloneFileBrowser.OpenFolderPanelAsync(
            LanguageControl.languagecontrol.GetbyIndex(CHOOSE_FOLDER_FOR_SAVING_FILES_LABEL), "", false,
            paths => {
                // Unlike the file pickers, a cancel still calls back, with false and null.
                if (paths.Length == 0) {
                    callback.Invoke(false, null);
                    return;
                }

                callback.Invoke(true, paths);
            });
    }

    /// <summary>
    /// Запуск мобильного файлового эксплорера и выбор дефолтной папки
    /// </summary>
    private void ShowMobileSystemFolderExplorer(Action<string, byte[], bool> successLoad,
        SystemExplorerSettings settings) {
        // Runs the gallery picker as a coroutine, so this MonoBehaviour must be active when it is
        // called.
        StartCoroutine(ShowMobileLoadDialogCoroutine(successLoad, settings));
    }

    /// <summary>
    /// Сбор данных для колбэка
    /// </summary>
    /// <param name="path">Путь до файла</param>
    /// <param name="successLoad">Колбэк</param>
    private void GatherDataForSuccessLoadCallback(string path, Action<string, byte[], bool> successLoad) {
        // The whole file is read before the size check. A length at or above the limit on the next
        // line replaces the bytes with null, and the third callback argument becomes false, so
        // callers must handle (path, null, false).
        var bytes = FileBrowserHelpers.ReadBytesFromFile(path);
        bytes = bytes.Length < 1173741824 ? bytes : null;
        successLoad?.Invoke(path, bytes, bytes != null);
    }

    /// <summary>
    /// Загрузка изображения в мобильной версии из файлового эксплорера и передача полученных данных в колбэк
    /// </summary>
    private IEnumerator ShowMobileLoadDialogCoroutine(Action<string, byte[], bool> successLoad,
        SystemExplorerSettings settings) {
        NativeGallery.MediaType filter;
        
        filter = NativeGallery.MediaType.Image;

        Debug.Log("Trying picked file by 'native gallery'");
        var permission = NativeGallery.GetMixedMediaFromGallery((path) =>
        {
            Debug.Log("Picked file by 'native gallery'");
            // The flag is cleared before the path is checked, so a cancelled pick also resets it.
            ShowedFileExplorer = false;
            if (!string.IsNullOrEmpty(path))
            {
                if (File.Exists(path))
                {
                    Debug.Log("Picked file path: " + path);
                    // Video files go through the raw byte read. Other files are decoded into a
                    // texture with a size limit of 1024 and re-encoded, as JPEG when IsJpeg
                    // matches and otherwise as PNG, and are reported as successful with no size
                    // check.
                    if (FileExplorerManager.IsVideoFile(path))
                    {
                        GatherDataForSuccessLoadCallback(path, successLoad);
                        return;
                    }

                    var texture = NativeGallery.LoadImageAtPath(path, 1024, false, true, false);
                    successLoad?.Invoke(path, NativeGallery.GetTextureBytes(texture, IsJpeg(path)), true);
                }
            }
        }, filter);

        // The picked file arrives only through the callback; the coroutine itself logs the
        // permission result and ends after one frame.
        Debug.Log("Permission result: " + permission);
        yield return null;
    }

    /// <summary>
    /// Запуск окна сохранения файла
    /// </summary>
    public void ShowSaveExplorer(byte[] file, string extension, Action success = null) {
        // Set before the coroutine starts and cleared by the coroutine once the dialog closes.
        ShowedFileExplorer = true;
        StartCoroutine(ShowSaveDialogCoroutine(file, extension, success));
    }

    /// <summary>
    /// Окно сохранения файла
    /// </summary>
    private IEnumerator ShowSaveDialogCoroutine(byte[] file, string extension, Action success) {
        // LoadingProgress.isOn stays true while the save dialog is awaited and is cleared whether
        // or not the user confirms.
        LoadingProgress.isOn = true;
        yield return FileBrowser.WaitForSaveDialog(FileBrowser.PickMode.FilesAndFolders, false, null, null,
            LanguageControl.languagecontrol.GetbyIndex(SAVE_FILE),
            LanguageControl.languagecontrol.GetbyIndex(SAVE));
        LoadingProgress.isOn = false;
        ShowedFileExplorer = false;
        // On success the bytes are written to the first result with the extension appended
        // directly, so the extension must carry its dot: a result of "report" with ".csv" gives
        // "report.csv".
        if (FileBrowser.Success) {
            if (FileBrowser.Result.Length == 0)
                yield break;
            
            FileBrowserHelpers.WriteBytesToFile(FileBrowser.Result[0] + extension, file);
            // The message shows for 3 seconds and then the optional success callback runs; a
            // cancelled dialog triggers neither.
            LoadingProgress.instance.GreenProgramMessageShow(SUCCESS_SAVED_FILE, 3f);
            success?.Invoke();
        }
    }

    /// <summary>
    /// Localization keys resolved through LanguageControl.GetbyIndex; SUCCESS_SAVED_FILE is passed
    /// to GreenProgramMessageShow as is.
    /// </summary>
    public const string LOAD_PICTURES = "interface_label_701";
    public const string PICTURES = "interface_label_702";
    public const string LOAD = "common_label_153";
    public const string SAVE = "interface_label_16";
    public const string SAVE_FILE = "interface_label_959";
    public const string SUCCESS_SAVED_FILE = "interface_label_960";
    
    /// <summary>
    /// Labels shown beside each extension filter in the desktop dialog.
    /// </summary>
    private const string IMAGE_FILES_FILTER_TEXT = "Image Files";
    private const string SOUND_FILES_FILTER_TEXT = "Sound Files";
    private const string VIDEO_FILES_FILTER_TEXT = "Video Files";
    private const string IMAGE_AND_VIDEO_FILES_FILTER_TEXT = "Image & Video Files";
    private const string ALL_FILES_FILTER_TEXT = "Image & Sound & Video files";
    private const string NCL_ARCHIVE_REPORT_TEXT = "NCL Reports";
    private const string CSV_FILES_FILTER_TEXT = "CSV Files";
    private const string DOCUMENTS_FILTER_TEXT = "PDF Documents";
}
