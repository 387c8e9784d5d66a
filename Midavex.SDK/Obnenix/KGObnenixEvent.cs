/*
 * Provides a read-only view over a dictionary of event fields, received as a KGObject base built
 * from the dictionary passed to the internal constructor. Each property looks up its key through
 * GetValueOrDefault and falls back to a typed default when the value is missing, and ToString
 * formats all four values.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;

namespace Midavex.SDK.Obnenix
{
    /**
     * @~english
     * @brief   KGObnenixEvent
     * 
     * @see		KGObnenixInvitation
     * 
     * @~korean
     * @brief   KGObnenixEvent
     * 
     * @see     KGObnenixInvitation
     */
    public sealed class KGObnenixEvent : KGObject<String, System.Object>
    {
        /// <summary>
        /// The four key names must match the keys present in the source dictionary, or the
        /// properties return their defaults.
        /// </summary>
        private static readonly string keyEventId = "eventId";
        private static readonly string keyEventDescription = "eventDescription";
        private static readonly string keyStartTime = "startTime";
        private static readonly string keyFinishTime = "finishTime";

        /**
         * @~english
         * @brief   eventId
         * @~korean
         * @brief   eventId
         */
        public int eventId
        {
            // Returns 0 when the eventId key is missing, so a 0 value cannot be told apart from an
            // absent id.
            get { return this.GetValueOrDefault(keyEventId, 0); }
        }

        /**
         * @~english
         * @brief   eventDescription
         * @~korean
         * @brief   eventDescription
         */
        public string eventDescription 
        {
            // The cast to string on null selects the string overload of GetValueOrDefault, and a
            // missing description yields null.
            get { return this.GetValueOrDefault(keyEventDescription, (string)null); }
        }

        /**
         * @~english
         * @brief   startTime
         * @~korean
         * @brief   startTime
         */
        public long startTime
        {
            // The 0L literal makes the default, and so the lookup, long-typed; a missing start
            // time gives 0.
            get { return this.GetValueOrDefault(keyStartTime, 0L); }
        }

        /**
         * @~english
         * @brief   finishTime
         * @~korean
         * @brief   finishTime
         */
        public long finishTime
        {
            get { return this.GetValueOrDefault(keyFinishTime, 0L); }
        }



        /// <summary>
        /// Being internal, this constructor leaves instance creation to code within this assembly,
        /// which supplies the dictionary.
        /// </summary>
        internal KGObnenixEvent(Dictionary<string, object> dic) : base(dic)
		{
		}

        /// <summary>
        /// Reads each property afresh, so missing fields print as their defaults, for example
        /// eventId 0 and an empty description.
        /// </summary>
        public override string ToString() {return string.Format("<KGObnenixEvent(eventId:{0}, eventDescription:{1}, startTime:{2}, finishTime:{3}>", eventId, eventDescription, startTime, finishTime);}
    }
}
