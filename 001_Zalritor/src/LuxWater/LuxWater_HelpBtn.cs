/*
 * Inspector attribute that carries a help-page URL string set through its constructor.
 */
using UnityEngine;

namespace LuxWater {
	/// <summary>
	/// Attribute that holds the URL of a help page for a script in the inspector.
	/// </summary>
	public class LuxWater_HelpBtn : PropertyAttribute {

		public string URL;

		public LuxWater_HelpBtn( string URL ) {
			this.URL = URL;
		}
	}
}
