/*
 * The game's own WWW: a GET request started on construction that a coroutine can yield on until the
 * response is in, read with the same text()/hasError() calls as the game's UnityWebRequests. It hides
 * UnityEngine.WWW inside namespace Zalritor.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Zalritor
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;
        readonly UnityWebRequestAsyncOperation sending;

        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            sending = request.SendWebRequest();
        }

        public override bool keepWaiting => sending.keepWaiting;
        public string error => request.error;
        public string text() => mgExtensions.text(request);
        public bool hasError() => mgExtensions.hasError(request);
        public void Dispose() => request.Dispose();
    }
}
