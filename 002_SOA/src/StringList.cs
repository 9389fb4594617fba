/*
 * Asset holding an editable list of text entries, created from the asset menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOA
{
	[CreateAssetMenu(fileName = "SOA_StringList", menuName="SOA/StringList")]
	public class StringList : ScriptableObject
	{
		public List<String> Values = new List<string>();
	}
}
