/*
 * Carries the details of a Lync connection event: an optional message, an event code and a flag
 * saying whether the event should be logged. Each constructor sets a different subset of these.
 * Any value not passed keeps its default, which is code Normal, flag false and message null. All
 * three values can still be changed through the properties afterwards.
 */
using System;

namespace GarreNex
{
    public class LyncConnectEventArgs : EventArgs
    {
        private string lyncEventMsg;
        private LyncEventCode code = LyncEventCode.Normal;
        private bool isLog = false;

        public string LyncEventMsg
        {
            get { return lyncEventMsg; }
            set { this.lyncEventMsg = value; }
        }

        public bool IsLog
        {
            get { return isLog; }
            set { isLog = value; }
        }

        public LyncEventCode Code
        {
            get { return code; }
            set { code = value; }
        }

        /// <summary>
        /// Only this constructor and the ones taking a code next to the flag let the code start as
        /// something other than Normal.
        /// </summary>
        public LyncConnectEventArgs(LyncEventCode Code)
        {
            code = Code;
        }

        public LyncConnectEventArgs(string LyncEventMsg)
        {
            this.lyncEventMsg = LyncEventMsg;
            // Setting Normal here repeats the field initializer, as in the other constructors that
            // assign it.
            this.code = LyncEventCode.Normal;
        }

        public LyncConnectEventArgs(bool IsLog)
        {
            this.isLog = IsLog;
            this.code = LyncEventCode.Normal;
        }

        public LyncConnectEventArgs(bool IsLog, string LyncEventMsg)
        {
            this.isLog = IsLog;
            this.lyncEventMsg = LyncEventMsg;
            this.code = LyncEventCode.Normal;
        }

        public LyncConnectEventArgs(bool IsLog, string LyncEventMsg, LyncEventCode Code)
        {
            this.isLog = IsLog;
            this.lyncEventMsg = LyncEventMsg;
            this.code = Code;
        }

        public LyncConnectEventArgs(bool IsLog, LyncEventCode Code)
        {
            this.isLog = IsLog;
            this.code = Code;
        }

        /// <summary>
        /// Leaves the message null and the log flag false.
        /// </summary>
        public LyncConnectEventArgs()
        {
            this.code = LyncEventCode.Normal;
        }
    }
}
