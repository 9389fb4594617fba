/*
 * Shows the string variable in a Text on enable, and refreshes it every frame only while
 * AlwaysUpdate is set.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SOA
{
	public class TextReplacer : MonoBehaviour
	{
		public Text Text;
		[FormerlySerializedAs("var")]
		public StringVar stringVar;
		public bool AlwaysUpdate;

		private void OnEnable()
		{
			Text.text = stringVar.Value;
		}
		
		void Update ()
		{
			if (AlwaysUpdate)
			{
				Text.text = stringVar.Value;
			}
		}
	}
}
