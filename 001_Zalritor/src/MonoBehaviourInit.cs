using UnityEngine;

/// <summary>
/// Since some issues happen in Awake()/Start() that take into account order of execution, we use OnBeforeRenderHandler() instead.
/// The problem with that function is that it also is unfortunately applied in edit mode, and any handler registered using onBeforeRender
/// are called, which the user dows not necessarily consider.
/// 
/// This class allows to create an editor safe Init function that is always executed at the right time.
/// </summary>
public abstract class MonoBehaviourInit : MonoBehaviour
{
	protected abstract void Init();

	public MonoBehaviourInit()
	{
		Application.onBeforeRender += OnBeforeRenderHandler;
	}

	protected virtual void OnDestroy()
	{
		Application.onBeforeRender -= OnBeforeRenderHandler;
	}

	protected virtual void OnBeforeRenderHandler()
	{
		if (!Application.isPlaying)
		{
			Application.onBeforeRender -= OnBeforeRenderHandler;
			return;
		}

		if (this == null) // Can happen if "Remove from scene" is selected for an object. OnDestroy is called, but the handler is still there.
		{
			return;
		}

		Application.onBeforeRender -= OnBeforeRenderHandler;

		if ((hideFlags & HideFlags.HideInHierarchy) == HideFlags.HideInHierarchy)
		{
			return;
		}

		Init();
	}

}
