/*
 * Forwards Unity lifecycle callbacks (Awake, Start, OnEnable, OnDisable, application quit) to
 * inspector-assigned UnityEvents so scene objects can react without code.
 */
using UnityEngine;

public class GameObjEvents : MonoBehaviour
{
    public UnityEngine.Events.UnityEvent OnAwakeAction;
    public UnityEngine.Events.UnityEvent OnStartAction;
    public UnityEngine.Events.UnityEvent OnEnableAction;
    public UnityEngine.Events.UnityEvent OnDisableAction;
    public UnityEngine.Events.UnityEvent OnAppQuitAction;

    void Awake()
    {
        OnAwakeAction?.Invoke();
    }

    // Use this for initialization
    void Start()
    {
        OnStartAction?.Invoke();
    }

    /// <summary>
    /// On an active object, OnEnable runs right after Awake, so OnEnableAction fires before
    /// OnStartAction.
    /// </summary>
    private void OnEnable()
    {
        OnEnableAction?.Invoke();
    }

    private void OnDisable()
    {
        OnDisableAction?.Invoke();
    }

    private void OnApplicationQuit()
    {
        OnAppQuitAction?.Invoke();
    }
}
