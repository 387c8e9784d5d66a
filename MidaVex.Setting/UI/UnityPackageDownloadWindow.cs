/*
 * Downloads a .unitypackage from the URL a UnityPackageUrlBuilder gives into the project folder
 * while a fixed-size editor window shows progress. It then opens Unity's import dialog for the
 * package, deletes the file and closes. OpenDialog runs the sequence on a delayed editor call:
 * download, import, close. Both the download and the import build the same file path from the
 * builder, and that shared path is how the downloaded file is handed on.
 */
using System.IO;
using System.Threading.Tasks;
using MidaVex.Core;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Networking;

namespace MidaVex.Setting.UI
{
    internal class UnityPackageDownloadWindow : EditorWindow
    {
        private static readonly string TAG = $"{nameof(WindowsSdkDownloadWindow)}";

        private ProgressBar downloadProgressBar;
        private UnityPackageUrlBuilder builder;

        public static void OpenDialog(UnityPackageUrlBuilder builder)
        {
            // Passing true opens a utility window, and setting max equal to min fixes its size at
            // 400 by 300.
            UnityPackageDownloadWindow wnd = GetWindow<UnityPackageDownloadWindow>(true);
            wnd.minSize = new Vector2(400, 300);
            wnd.maxSize = wnd.minSize;

            // The work waits until the current editor update has finished. The builder is stored
            // on the window first because both later steps read it, and the download writes to the
            // progress bar that CreateGUI creates.
            EditorApplication.delayCall += async () =>
            {
                wnd.builder = builder;
                await wnd.DownloadUnityPackage();
                wnd.ImportUnityPackage();
                wnd.Close();
            };
        }

        public void CreateGUI()
        {
            VisualElement root = rootVisualElement;

            // Download
            var downloadInfo = new Label("Download .unitypackage");
            root.Add(downloadInfo);

            downloadProgressBar = new ProgressBar
            {
                title = "Downloading .."
            };
            root.Add(downloadProgressBar);
        }

        private async Task DownloadUnityPackage()
        {
            using var request = UnityWebRequest.Get(builder.BuildUrl());

            string filePath = Path.Combine(PathUtil.GetProjectPath(), builder.GetFileName());
            request.downloadHandler = new DownloadHandlerFile(filePath);
            var operation = request.SendWebRequest();
            // The loop polls once per frame through Task.Yield. downloadProgress runs from 0 to 1,
            // so 0.25 shows as 25 on the bar.
            while (!operation.isDone)
            {
                downloadProgressBar.value = request.downloadProgress * 100;
                await Task.Yield();
            }

            if (request.result == UnityWebRequest.Result.Success)
            {
                GameLog.Information(TAG, "Download successful!!" + "\n" + filePath);
                downloadProgressBar.title = $"Download successful!!";
                downloadProgressBar.value = 100;
            }
            else
            {
                GameLog.Information(TAG, "Download Failed - " + filePath);
                // A failed download removes any partial file, so ImportUnityPackage finds nothing
                // and skips the import.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
        }

        private void ImportUnityPackage()
        {
            string filePath = Path.Combine(PathUtil.GetProjectPath(), builder.GetFileName());
            if (File.Exists(filePath))
            {
                // Passing true opens the interactive import dialog, and the downloaded file is
                // deleted after that call.
                AssetDatabase.ImportPackage(filePath, true);
                File.Delete(filePath);
            }
        }
    }
}
