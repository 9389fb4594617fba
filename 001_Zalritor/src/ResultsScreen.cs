/*
 * Holds the results panel, the per-player result prefab and its parent, and the countdown and
 * message texts. Awake stores the instance in the static s.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zalritor;

public class ResultsScreen : MonoBehaviour
{
	public static ResultsScreen s;
	
	public GameObject mainPanel; //includes countdown, resultstxt
	public GameObject playerResultPrefab;
	public Transform playerResultsParentTF; //attached to mainPanel
	public GameObject panelResults;
	
	public Text countdownTxt;   //countdown to quit after seeing results
	public Text resultsMsgTxt;

	void Awake()
	{
		s = this;
	}
}
