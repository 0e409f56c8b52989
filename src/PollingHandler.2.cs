/*
 * Shows server-connection status text on one label through SetLocalizedText, with its flag set to
 * true.
 */
using UnityEngine;

using UnityExtensions;

public class PollingHandler : MonoBehaviour
{
		#region Inspector Properties
		[SerializeField]
		UILabel m_connectServerTextLabel;
		#endregion

		void Awake () 
		{
	
		}
		
		public void SetPollingText(string text)
		{
				m_connectServerTextLabel.SetLocalizedText(text, true);
		}
}
