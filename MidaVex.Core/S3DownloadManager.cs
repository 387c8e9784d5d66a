/*
 * Fetches files relative to a base address kept in EditorPrefs and turns the bytes into a file on
 * disk, an imported asset, a texture or text. Each public method calls the private Download, which
 * streams the body in chunks, reports percentage progress and returns null on any failure after
 * logging it. On null the public methods stop: nothing is written or imported, and the texture and
 * text methods return null.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using MidaVex.Setting.Windows;
using UnityEditor;
using UnityEngine;

namespace MidaVex.Core
{
    /// <summary>
    /// Downloads the SDK's editor files (style sheet, images, guide documents, the Windows SDK zip) from the download
    /// server. Its base address is the EditorPrefs setting <see cref="BaseUrlKey"/>; without it nothing is downloaded.
    /// </summary>
    internal sealed class S3DownloadManager
    {
        private static readonly string TAG = nameof(S3DownloadManager);
        public static readonly string BaseUrlKey = "MidaVex_DownloadBaseUrl";

        private static S3DownloadManager instance;
        /// <summary>
        /// Created on first access and then reused, so every download goes through the same
        /// HttpClient.
        /// </summary>
        public static S3DownloadManager Instance => instance ?? (instance = new S3DownloadManager());

        /// <summary>
        /// A request that runs past 60 seconds is cancelled; the resulting exception is caught in
        /// Download and logged as a failure.
        /// </summary>
        private readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>
        /// Read on each access, so a change to the preference applies to the next download.
        /// </summary>
        public string BaseUrl => EditorPrefs.GetString(BaseUrlKey, string.Empty);

        /// <summary>The file's bytes, or null when the base address is not set or the download fails. Progress is 0..100.</summary>
        private async Task<byte[]> Download(string relativePath, Action<float> onProgress = null)
        {
            // A missing base address is only a warning, and nothing is sent.
            if (string.IsNullOrEmpty(BaseUrl))
            {
                GameLog.Warning(TAG, $"Download - no download address (EditorPrefs {BaseUrlKey}): {relativePath}");
                return null;
            }

            // Exactly one slash joins the parts: base "root/" and path "/img/a.png" give
            // "root/img/a.png".
            var url = BaseUrl.TrimEnd('/') + "/" + relativePath.TrimStart('/');
            try
            {
                // ResponseHeadersRead returns once the headers arrive, so the body can be read
                // piece by piece and progress reported while it downloads.
                using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        GameLog.Error(TAG, $"Download - {url} : {(int)response.StatusCode} {response.ReasonPhrase}");
                        return null;
                    }

                    // This is -1 when the server sends no length; then only the final 100 is
                    // reported.
                    var total = response.Content.Headers.ContentLength ?? -1;
                    using (var body = await response.Content.ReadAsStreamAsync())
                    using (var data = new MemoryStream())
                    {
                        var buffer = new byte[81920];
                        int read;
                        while ((read = await body.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            data.Write(buffer, 0, read);
                            // Example: for a 200000-byte file, once 81920 bytes have arrived this
                            // reports 40.96.
                            if (total > 0) onProgress?.Invoke(data.Length * 100f / total);
                        }
                        // Sent even when the length was unknown, so a progress bar reaches its end
                        // on every successful download.
                        onProgress?.Invoke(100f);
                        return data.ToArray();
                    }
                }
            }
            catch (Exception e)
            {
                // GetBaseException gives the innermost cause, for example the error underneath an
                // HttpRequestException.
                GameLog.Error(TAG, $"Download - {url} : {e.GetBaseException().Message}");
                return null;
            }
        }

        /// <summary>Downloads the Windows SDK zip to <see cref="WindowsSupport.TemporaryFilePath"/>.</summary>
        public async Task DownloadWindowsSdk(Action<float> onProgress = null)
        {
            var bytes = await Download(WindowsSupport.NativeWindowsSdkZipName, onProgress);
            if (bytes == null) return;
            // File.WriteAllBytes does not create folders, so the target folder is created first;
            // an existing file is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(WindowsSupport.TemporaryFilePath));
            File.WriteAllBytes(WindowsSupport.TemporaryFilePath, bytes);
        }

        /// <summary>Downloads a style sheet into the project and imports it.</summary>
        public async Task DownloadStyleSheetFile(string fileName, string destAssetPath)
        {
            var bytes = await Download(fileName);
            if (bytes == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(destAssetPath));
            File.WriteAllBytes(destAssetPath, bytes);
            AssetDatabase.ImportAsset(destAssetPath);
        }

        /// <summary>The downloaded image, or null.</summary>
        public async Task<Texture2D> DownloadTexture2D(string relativePath)
        {
            var bytes = await Download(relativePath);
            if (bytes == null) return null;
            // The 2x2 size is only a starting point; LoadImage replaces it with the decoded
            // image's size.
            var texture = new Texture2D(2, 2);
            texture.LoadImage(bytes);
            return texture;
        }

        /// <summary>The downloaded document's text, or null.</summary>
        public async Task<string> DownloadDocument(string fileName)
        {
            var bytes = await Download(fileName);
            return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes);
        }
    }
}
