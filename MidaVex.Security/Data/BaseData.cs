/*
 * Holds the type and lang strings shared by the screen data classes that derive from it.
 */
using System;

namespace MidaVex.Security.Data
{
    [Serializable]
    internal class BaseData
    {
        public string type;
        public string lang;
    }
}
