/*
 * Shows the buy-hero-power popup with the player's current hero power and premium currency, and
 * closes it from its close button or the Android back key. Closing runs the static closeCallback
 * if it is set, then calls BindBack on the PuzzleMain found in the scene at start, if there is
 * one.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class ShopBuyHeroPowerPopupHandler : MonoBehaviour
{
		#region Serialized Properties
		[SerializeField]
		private UILabel m_titleLabel;
		[SerializeField]
		private UILabel m_heroPowerValueLabel;
		[SerializeField]
		private UILabel m_premiumCurrencyValueLabel;
		[SerializeField]
		private GameObject m_closeButton;
		#endregion

		public static GalnovoAction closeCallback;
		private PuzzleMain puzzle;

		#region OnEnable OnDisable

		void OnEnable()
		{
	        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
		}

		void OnDisable()
		{
	        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
		}
		#endregion

		void Start()
		{
				// Assigning with = rather than += replaces any earlier click handler on the close
				// button.
				UIEventListener.Get(m_closeButton).onClick = OnCloseButtonClicked;

				m_titleLabel.SetLocalizedText("POPUP_BUY_HERO_POWER_TITLE");
				m_heroPowerValueLabel.text = GameUtility.GetGamePlayer().hero_power.ToString();
				m_premiumCurrencyValueLabel.text = GameUtility.GetGamePlayer().premium_currency.ToString();
				// FindObjectOfType returns null when no PuzzleMain is in the scene, and the later
				// BindBack call is then skipped.
				puzzle = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
		}

		void OnAndroidBackButton()
		{
				OnCloseButtonClicked(null);
		}

		void OnCloseButtonClicked(GameObject param)
		{
				Service.Get<PopupService>().CloseTopestPopup(false);

				if(closeCallback != null){
						closeCallback.InvokeEvent();
				}

				if(puzzle){
						puzzle.BindBack();
				}


		}
}
