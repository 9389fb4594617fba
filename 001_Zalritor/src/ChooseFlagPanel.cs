/*
 * Start and Update are empty, so this component has no runtime behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChooseFlagPanel : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
