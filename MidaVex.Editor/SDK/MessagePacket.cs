/*
 * Wraps a key/value dictionary as an SdkObject and adds no accessors of its own.
 */
using System.Collections.Generic;
using MidaVex.Editor.Core;

namespace MidaVex.Editor.SDK
{
    internal class MessagePacket : SdkObject
    {
        public MessagePacket(IDictionary<string, object> dictionary) : base(dictionary)
        {
        }
    }
}
