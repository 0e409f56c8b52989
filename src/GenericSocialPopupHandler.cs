/*
 * Shows a confirm-or-cancel popup about another player, with their name, level, last login time
 * and a leader-card thumbnail. Init fills the labels and stores both callbacks, then starts a task
 * that loads the thumbnail in the background. The icon is set only when that task finishes. Each
 * button closes the top popup before it runs its stored callback.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class GenericSocialPopupHandler : MonoBehaviour
{
	[SerializeField]
	private UILabel _labelTitle;
	[SerializeField]
	private UILabel _labelFriendName;
	[SerializeField]
	private UILabel _labelLevel;
	[SerializeField]
	private UILabel _labelLastLogin;
    [SerializeField]
    private UILabel _okButtonLabel;
    [SerializeField]
    private UILabel _cancelButtonLabel;
    [SerializeField]
    private UITexture _icon;
    private GalnovoAction _OKAction        = null;
    private GalnovoAction _CancelAction    = null;

    /// <summary>
    /// Every label text is set before ConstraintSize runs, because the size depends on the text.
    /// The organizer runs last so the layout uses the final label sizes.
    /// </summary>
    public void Init(string title, SocialPlayer player, string okButtonName, GalnovoAction okAction, string cancelButtonName, GalnovoAction cancelAction)
    {
        this._labelTitle.text = title.ToUpper();
        this._labelFriendName.text = player.getDisplayName();
        // The translated "LV" text, a space and the level are joined, so level 12 gives the LV
        // text followed by " 12".
        this._labelLevel.text = Text.Get("LV") + " " + player.playerLevel;
        this._labelLastLogin.text = Text.Get("LAST_LOGIN") + " " + GameUtility.ConvertLongToDateText(player.lastLoginTime, true);
        // The call returns at once and the thumbnail loads later, so _icon keeps its old texture
        // until PrecacheTexture ends.
        this.StartTask(PrecacheTexture(player.leaderCard));
        this._okButtonLabel.text = okButtonName;
        this._OKAction = okAction;
        this._cancelButtonLabel.text = cancelButtonName;
        this._CancelAction = cancelAction;

        this._labelTitle.ConstraintSize();
        this._okButtonLabel.ConstraintSize();
        this._cancelButtonLabel.ConstraintSize();

        if (this.gameObject.GetComponent<GeneralPopupOrganizer>())
        {
            this.gameObject.GetComponent<GeneralPopupOrganizer>().Organize();
        }
    }
    /// <summary>
    /// A polling indicator is shown while this runs. The load step is skipped when the THUMB asset
    /// is already loaded. UntilDone makes the task wait for the load before the polling is hidden
    /// and the texture is read.
    /// </summary>
    IEnumerator PrecacheTexture(Unit data)
    {
        Service.Get<PopupService>().ShowPolling(string.Empty);

        var unit_loader = Service.Get<UnitAssetService>();

        if (!unit_loader.isUnitLoaded(data.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB))
        {
            yield return this.StartTask(unit_loader.loadSingleUnitFlow(data.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB, false, false)).UntilDone;
        }

        Service.Get<PopupService>().HidePolling();

        this._icon.mainTexture = GameUtility.GetIconThumbnailTextureForUnit(data);
    }
    /// <summary>
    /// The stored callbacks may be null and are skipped in that case, so callers can pass null for
    /// either button.
    /// </summary>
    private void OnOKButtonClicked()
    {
        Service.Get<PopupService>().CloseTopestPopup();

        if (_OKAction != null)
            _OKAction.InvokeEvent();
    }

    private void OnCancelButtonClicked()
    {
        Service.Get<PopupService>().CloseTopestPopup();

        if (_CancelAction != null)
            _CancelAction.InvokeEvent();
    }
}
