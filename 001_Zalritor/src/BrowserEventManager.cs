/*
 * A single static hub of parameterless and typed events that both browser-side and in-engine code
 * raise and subscribe to. Each field wraps a C# event with Raise, Subscribe and Unsubscribe
 * methods.
 */
using System;
using UnityEngine;

/// <summary>
/// Central C# event hub for any external UI that wants to observe
/// gameplay, context, score, or room-invite events without copy/pasting.
///
///  For external code used in WebGL:
///     BrowserEventManager.Instance.OnGameplayStarted.Raise();
///     BrowserEventManager.Instance.OnGameContextChanged.Raise(payload);
///     [etc]
/// 
///  For internal code, ie inside Unity (allows me to test in Unity for WebGL external react browser communication)
///     BrowserEventManager.Instance.OnHappytime.Subscribe(OnHappytime);
///      // ...in OnDestroy() or OnDisable():
///      BrowserEventManager.Instance.OnHappytime.Unsubscribe(OnHappytime);
/// </summary>
public class BrowserEventManager {
    /// <summary>
    /// Created when the type is first used and never replaced, so every caller shares the same
    /// handlers.
    /// </summary>
    public static BrowserEventManager Instance { get; } = new BrowserEventManager();

    public BrowserEvent OnGameplayStarted = new BrowserEvent();

    public BrowserEvent OnGameplayStopped = new BrowserEvent();

    public BrowserEvent OnHappytime = new BrowserEvent();

    public BrowserEvent<GameContextPayload> OnGameContextChanged = new BrowserEvent<GameContextPayload>();

    public BrowserEvent<int> OnScoreSubmitted = new BrowserEvent<int>();

    public BrowserEvent<RoomJoinedPayload> OnRoomJoinedForInvite = new BrowserEvent<RoomJoinedPayload>();

    public BrowserEvent OnRoomLeftForInvite = new BrowserEvent();

    /// <summary>
    /// Raise does nothing when no handler is attached. A handler subscribed twice runs twice, and
    /// each Unsubscribe removes one copy.
    /// </summary>
    public class BrowserEvent {
        public event Action Handler;
        public void Raise() => Handler?.Invoke();
        public void Subscribe(Action h) => Handler += h;
        public void Unsubscribe(Action h) => Handler -= h;
    }

    /// <summary>
    /// Works the same as the parameterless version, passing one payload of type T to every handler.
    /// </summary>
    public class BrowserEvent<T> {
        public event Action<T> Handler;
        public void Raise(T payload) => Handler?.Invoke(payload);
        public void Subscribe(Action<T> h) => Handler += h;
        public void Unsubscribe(Action<T> h) => Handler -= h;
    }


}
