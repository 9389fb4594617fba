/*
 * Wires a UI button so that each click runs the analyze method of the HackOff component on the
 * assigned player. A coroutine mode can instead repeat that call every updateInterval seconds
 * while isAnalyzing stays true, and the button label shows which state it is in. assignPlayer has
 * to run before the first click, because the click reads the player field directly.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Zalritor
{
    public class AnalyzePlayerBtn : MonoBehaviour
    {
        private Button btn;
        private Player player;
        private Coroutine analysisRoutine;
        private bool isAnalyzing;
      private float updateInterval = 5f;

        void Awake()
        {
            btn = GetComponent<Button>();
            btn.onClick.AddListener(analyzePlayer);
        }

        public void assignPlayer(Player otherPlayer)
        {
            player = otherPlayer;
        }

        private void analyzePlayer()
        {
        player.GetComponent<HackOff>().analyze();
    }

    private void toggleAnalysis()
    {
        isAnalyzing = !isAnalyzing;

        // Stopping any running loop first means a second toggle never leaves two loops running.
        if (analysisRoutine != null) {
          StopCoroutine(analysisRoutine);
        }

        btn.GetComponentInChildren<Text>().text = isAnalyzing ? "(Analyzing)" : "ANALYZE";

        if (isAnalyzing)
        {
          analysisRoutine = StartCoroutine(doAnalyzePlayer());
        }
    }
    
    private IEnumerator doAnalyzePlayer()
    {
      while (isAnalyzing) {
        player.GetComponent<HackOff>().analyze();
        yield return new WaitForSeconds(updateInterval);
      }
    }

    }
}
