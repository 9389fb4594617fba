/*
 * Serializable record pairing a text string with its display color and display time.
 */
using UnityEngine;

namespace ChobiAssets.PTM
{
	[System.Serializable]
	internal class TextProp
	{
		public string textString;
		public Color textColor;
		public float displayTime;

		public TextProp(string newString, Color newColor, float newTime)
		{
			textString = newString;
			textColor = newColor;
			displayTime = newTime;
		}
	}
}
