/*
 * Handles a quest popup: it hides the play button on wake, lights up to three star sprites from a
 * count, and routes play and close clicks. Play either raises the static MissionComplete event and
 * closes the popup, or loads the battle scene, depending on m_hack.
 */
using UnityEngine;
using EvbeDor;

using UnityExtensions;

public class QuestPopupHandler : MonoBehaviour
{
		#region Inspector
		[SerializeField]
		UILabel m_questTitle;
		[SerializeField]
		UILabel m_questDescription;

		[SerializeField] UISprite m_prevStar1;
		[SerializeField] UISprite m_prevStar2;
		[SerializeField] UISprite m_prevStar3;

		[SerializeField] UISprite m_star1;
		[SerializeField] UISprite m_star2;
		[SerializeField] UISprite m_star3;
		
		[SerializeField]
		UIButton m_playButton;
		#endregion

		public static event GalnovoAction MissionComplete;
	
		bool m_hack = false;

		void Awake ()
		{
				//Hide the battle button
				m_playButton.gameObject.SetActive(false);
				m_playButton.transform.FindChild("Background").GetComponent<UISprite>().spriteName = "";
		}

		/// <summary>
		/// With m_hack false, as it is initialised, a click loads the battle scene through
		/// SceneService.
		/// </summary>
		void OnClickPlay()
		{
				if(m_hack){
						MissionComplete.InvokeEvent();
						Service.Get<PopupService>().CloseTopestPopup(false);
				}
				else {
						D.Log("Getting scene service");
						var sceneService = Service.Get<SceneService>();
						sceneService.LoadScene(sceneService.BattleScene);
				}
		}

		void OnClickClose()
		{
				Service.Get<PopupService>().CloseTopestPopup(false);
		}

		/// <summary>
		/// Stars fill from the first: each case lights its star and falls through to the lower
		/// ones. For example, 2 lights star1 and star2, while 0, negative values or values above 3
		/// leave all stars inactive. A missing star reference makes it return with no change.
		/// </summary>
		public void SetStarLevel(int stars)
		{
				if(m_star1 == null || m_star2 == null  || m_star3 == null){
						return;
				}

				m_star1.spriteName = "star_inactive";
				m_star2.spriteName = "star_inactive";
				m_star3.spriteName = "star_inactive";

				switch(stars){
					case 3: m_star3.spriteName = "star_active";
					goto case 2;
					case 2: m_star2.spriteName = "star_active";
					goto case 1;
					case 1: m_star1.spriteName = "star_active";
						break;
				}
		}
}
