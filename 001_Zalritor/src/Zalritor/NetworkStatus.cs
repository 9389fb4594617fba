/*
 * Holds the global network status and calls onStatusChange with the new value on every set of
 * curStatus, even when the value is unchanged.
 */
using UnityEngine;
using Zalritor;
using System;

namespace Zalritor
{
    public class NetworkStatus
    {

        /// <summary>
        /// Starts as a no-op, so setting the status works without subscribers.
        /// </summary>
        public static Action<NetStatus> onStatusChange = (NetStatus a) => { };

        public static NetStatus _curStatus = NetStatus.NotConnected;
        public static NetStatus curStatus
        {
            get { return _curStatus; }
            set
            {
                _curStatus = value;
                onStatusChange(_curStatus);
            }
        }


    }
}
