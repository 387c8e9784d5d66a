/*
 * Locates, versions and installs the native Windows SDK for the editor. TargetSdkVersion picks the
 * wanted version, which sets the zip name and from it the temporary cache paths. UnZipWindowsSdk
 * runs after SettingManager's download step. It extracts that zip into the MidaVexWin folder
 * beside Assets, which WindowsPostBuild copies into each Windows build. GetInstalledVersion and
 * TryCompareToTargetVersion inspect what is already installed there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using UnityEngine;
using MidaVex.Core;
using MidaVex.Core.Unity;

namespace MidaVex.Setting.Windows
{
	internal static class WindowsSupport
	{
        private static readonly string TAG = "WindowsSupport";

        public static string TargetSdkVersion 
		{ 
			get 
			{
				// When the SDK_Developer.txt marker exists, the version comes from the
				// configuration, which ChangeWindowsSdkVersionForBuild can set; otherwise the
				// version bundled in SdkVersion is used.
				if (SettingManager.IsSdkDeveloper)
					return SettingManager.GetConfiguration().nativeSdkDependencies.windowsVersion;

				return SdkVersion.WindowsSdkVersion;
			}
        }

		public static string NativeWindowsSdkZipName
		{
			get
			{
				var version = TargetSdkVersion;
				// Dev versions go into the file name verbatim, and all others are first refined to
				// three parts by VersionUtil.
				if (VersionUtil.IsDev(version))
				{
					return $"MelvaVioDK_Windows_{version}_Publishing.zip";
				}
				else
				{
					return $"MelvaVioDK_Windows_{VersionUtil.RefineVersion(version, 3),3}_Publishing.zip";
				}
			}
		}
		public static string TemporaryFilePath => Application.temporaryCachePath + "/" + NativeWindowsSdkZipName;
		/// <summary>
		/// Replace removes every ".zip" in the path, which gives an extraction folder next to the
		/// archive in the cache.
		/// </summary>
		public static string TemporaryDirectoryPath => TemporaryFilePath.Replace(".zip", "");
		
		public static string BinaryDirectoryPath => TemporaryDirectoryPath + "/Binary";

		public static string SdkPath => Path.Combine(Path.GetFullPath(Path.Combine(Application.dataPath, "..")), "MidaVexWin");
		public static string SdkFilePath => Path.Combine(SdkPath, "MidaVex.dll");

		public static string GetInstalledVersion()
		{
			if(!Directory.Exists(SdkPath) || !File.Exists(SdkFilePath))
			{
				// Returned when either the folder or the DLL is missing, so callers still get a
				// four-part version string.
				return "0.0.0.0";
			}

			var fileInfo = FileVersionInfo.GetVersionInfo(SdkFilePath);
			// The DLL's FileVersion is refined to four parts, matching the format of the
			// missing-SDK value above.
			return VersionUtil.RefineVersion(fileInfo.FileVersion, 4);
		}

		public static bool TryCompareToTargetVersion(string version, out int comparisonResult)
		{
			if(Directory.Exists(SdkPath))
			{
				comparisonResult = VersionUtil.Compare(version, TargetSdkVersion);
				if(comparisonResult > 0)
					GameLog.Information(TAG, $"The Windows SDK version is higher than {TargetSdkVersion}");
				return true; // Directory exist
			}

			// Without the SDK folder the result is -1 and the method returns false, so callers
			// must check the return value before using comparisonResult.
			comparisonResult = -1;
			return false; // Directory doesn't exist
        }

		public static async Task UnZipWindowsSdk()
		{
			string zipFilePath = TemporaryFilePath;
			string temporaryDirectoryPath = TemporaryDirectoryPath;

			// Nothing happens if no downloaded zip is present in the cache.
			if (File.Exists(zipFilePath))
			{
				if (Directory.Exists(temporaryDirectoryPath))
				{
					// Any earlier extraction is removed first, because ZipFile extraction throws
					// when a file it would write already exists.
					Directory.Delete(temporaryDirectoryPath, true);
				}
				
				// Extraction runs on a thread-pool task so the awaiting caller is not blocked
				// while the archive is unpacked.
				await Task.Run(() =>
				{
					using (var zipArchive = ZipFile.OpenRead(zipFilePath))
					{
						zipArchive.ExtractToDirectory(temporaryDirectoryPath);
					}
				});

				// If the archive has a Binary subfolder, only that folder is copied; otherwise the
				// whole extracted tree is copied. Either way, existing files in SdkPath are
				// overwritten.
				if(Directory.Exists(BinaryDirectoryPath))
					PathUtil.CopyDirectory(BinaryDirectoryPath, SdkPath, true);
				else
					PathUtil.CopyDirectory(temporaryDirectoryPath, SdkPath, true);

                GameLog.Information(TAG, $"Move successful!!\n{SdkPath}");
			}
		}
	}
}
