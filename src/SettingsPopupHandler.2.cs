/*
 * Sets the HUD title to the options title key when the settings popup starts.
 */
using UnityEngine;
using EvbeDor;

public class SettingsPopupHandler : MonoBehaviour
{
        #region Serialized Properties
        [SerializeField]
        private UILabel m_labelMusic;
        [SerializeField]
        private UILabel m_labelEffects;
        #endregion

        public void Init()
        {
        }

		void Start()
		{
				Service.Get<HUDService>().SetHUDTitle("HUD_OPTIONS");
		}
}
