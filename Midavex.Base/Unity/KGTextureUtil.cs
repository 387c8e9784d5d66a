/*
 * Saves a texture as PNG to a random file in Unity's temporary cache folder. The encoding and the
 * path lookup run on the main thread through the async manager, while the caller blocks on a
 * future for the bytes. The returned context deletes the file when it is disposed.
 */
using System;
using System.IO;
using UnityEngine;

using Midavex.Base;

namespace Midavex.Base.Unity
{
    public class KGTextureUtil
    {
        public class SavedTextureContext : IDisposable
        {
            public String path { get; private set; }
            internal SavedTextureContext(String path)
            {
                this.path = path;
            }

            public void Dispose()
            {
                KGDebug.Verbose("Dispose Texture : " + this.path);

                // A failed delete is logged and not rethrown, so Dispose does not throw.
                try
                {
                    if (File.Exists(this.path)) File.Delete(this.path);
                }
                catch (System.Exception e)
                {
                    KGDebug.Exception(e);
                }
            }
        }

        public static SavedTextureContext SaveTexture(Texture2D texture)
        {
            if (texture == null) throw new ArgumentNullException("texture");

            KGFuture<byte[]> ft = new KGFuture<byte[]>();

            string path = "";
            // The path is assigned inside the lambda and read only after Acquire returns. When
            // called on the main thread, Acquire's own flush runs this action.
            KGAsyncManager.instance.QueueOnMainThread(() =>
            {
                path = Path.Combine(Application.temporaryCachePath, Path.GetRandomFileName());
                ft.Produce(texture.EncodeToPNG());
            });

            byte[] bytes = null;
            bytes = ft.Acquire();
            KGDebug.Verbose(path);
            File.WriteAllBytes(path, bytes);

            return new SavedTextureContext(path);
        }
    }
}
