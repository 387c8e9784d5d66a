/*
 * Downloads the Windows SDK archive, extracts it and copies the result into the SDK path, showing
 * a progress bar for each stage in a fixed-size editor window. CreateGUI builds the bars and then
 * runs the sequence. The download reports through OnDownloadProgress, UnZipWindowsSdk extracts on
 * a worker thread and copies the files, and ClearAndClose removes the temporary file and directory
 * before closing. When the window is disabled, the configuration's installed Windows version is
 * refreshed from WindowsSupport.GetInstalledVersion.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using MidaVex.Core;
using MidaVex.Setting.Windows;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI
{
    internal class WindowsSdkDownloadWindow : EditorWindow
    {
        private static readonly string TAG = $"{nameof(WindowsSdkDownloadWindow)}";

        private ProgressBar downloadProgressBar;
        private ProgressBar unZipProgressBar;
        private Progress<CompressionProgressInfo> progress;

        public static void OpenDialog()
        {
            WindowsSdkDownloadWindow wnd = GetWindow<WindowsSdkDownloadWindow>(true);
            wnd.minSize = new Vector2(400, 300);
            wnd.maxSize = wnd.minSize;
        }

        public void OnDisable()
        {
            // Unity also calls OnDisable when the window closes, so the stored version is
            // refreshed after the sequence ends.
            SettingManager.GetConfiguration().windows.installedVersion = WindowsSupport.GetInstalledVersion();
        }

        public async void CreateGUI()
        {
            VisualElement root = rootVisualElement;

            // Download
            var downloadInfo = new Label("Download SDK");
            root.Add(downloadInfo);
            
            downloadProgressBar = new ProgressBar
            {
                title = "Downloading .."
            };
            root.Add(downloadProgressBar);

            // Unzip
            var unZipInfo = new Label("Unzip SDK");
            root.Add(unZipInfo);

            unZipProgressBar = new ProgressBar
            {
                title = "Unzipping .."
            };
            root.Add(unZipProgressBar);

            // The steps start only after both bars exist, because the progress callbacks write to
            // them. ClearAndClose still runs when no archive was found, since UnZipWindowsSdk then
            // does nothing.
            await S3DownloadManager.Instance.DownloadWindowsSdk(OnDownloadProgress);
            await UnZipWindowsSdk();
            ClearAndClose();
        }

        private void OnDownloadProgress(float progress)
        {
            // progress is on a 0 to 100 scale. The title changes once the value is within 1e-6 of
            // 100, which allows for float rounding.
            downloadProgressBar.value = progress;
            if (Math.Abs(100f - progress) < 1e-06f)
            {
                downloadProgressBar.title = $"Download successful!!";
            }
        }

        private void ClearAndClose()
        {
            if (File.Exists(WindowsSupport.TemporaryFilePath))
            {
                File.Delete(WindowsSupport.TemporaryFilePath);
            }

            if (Directory.Exists(WindowsSupport.TemporaryDirectoryPath))
            {
                Directory.Delete(WindowsSupport.TemporaryDirectoryPath, true);
            }


            Close();
        }

        private async Task UnZipWindowsSdk()
        {
            string zipFilePath = WindowsSupport.TemporaryFilePath;
            string temporaryDirectoryPath = WindowsSupport.TemporaryDirectoryPath;

            if (File.Exists(zipFilePath))
            {
                // Progress<T> posts each report to the synchronization context that is current
                // when it is constructed, so the bar is updated there rather than on the
                // extraction thread. For example, 30 of 120 entries gives 30 / 120 * 100 = 25.
                progress = new Progress<CompressionProgressInfo>(info =>
                {
                    unZipProgressBar.value = (float)info.ProcessedCount / info.TotalCount * 100;
                });

                // clear target directory
                if (Directory.Exists(temporaryDirectoryPath))
                {
                    // The directory is cleared so extraction starts into an empty directory.
                    Directory.Delete(temporaryDirectoryPath, true);
                }


                // Extraction runs on a thread pool thread, which keeps the editor responsive while
                // this method awaits it.
                await Task.Run(() =>
                {
                    using (var zipArchive = ZipFile.OpenRead(zipFilePath))
                    {
                        zipArchive.ExtractToDirectory(temporaryDirectoryPath, progress);
                    }
                });

                unZipProgressBar.title = $"UnZip successful!!";
                unZipProgressBar.value = 100;

                GameLog.Information(TAG, $"UnZip successful!!");

                // If the extracted tree contains BinaryDirectoryPath, only that directory is
                // copied into SdkPath. Otherwise the whole extracted directory is copied.
                if (Directory.Exists(WindowsSupport.BinaryDirectoryPath))
                    PathUtil.CopyDirectory(WindowsSupport.BinaryDirectoryPath, WindowsSupport.SdkPath, true);
                else
                    PathUtil.CopyDirectory(temporaryDirectoryPath, WindowsSupport.SdkPath, true);
                
                GameLog.Information(TAG, $"Move successful!!" + "\n" + WindowsSupport.SdkPath);
            }
        }
    }
}
