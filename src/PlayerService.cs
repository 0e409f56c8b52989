/*
 * Holds music and effects volumes plus hint and legend toggles, loading them from PlayerPrefs in
 * Init and writing each back from its setter. The private On*Change handlers set a value and then
 * notify SoundService or the hint listeners. When enabled with a GamePlayer present, it also fills
 * a battle panel: a header with the current and total wave and three star objectives. That panel
 * needs a WaveManager in the scene and the player's battleData.
 */
using System;
using UnityEngine;
using EvbeDor;
using JsonFx.Json;
using UnityExtensions;

public class PlayerService : CSingleton 
{
	[SerializeField] private UILabel m_headerLabel;
	/// <summary>
	/// Indexes 0 to 2 are stars one to three, so each array needs at least three elements.
	/// </summary>
	[SerializeField] private UILabel[] m_achievementLabels;
	[SerializeField] private UISprite[] m_achievementStars;

	private float m_musicVolume;
	public float MusicVolume
	{
		get { return m_musicVolume; }
		set 
		{
			m_musicVolume = value; 
			// Stored and saved at once, so the value survives even if the app exits right after.
			PlayerPrefs.SetFloat("MusicVolume", m_musicVolume);
			PlayerPrefs.Save();
		}
	}

	private float m_effectsVolume;
	public float EffectsVolume
	{
		get { return m_effectsVolume; }
		set 
		{
			m_effectsVolume = value; 
			PlayerPrefs.SetFloat("EffectsVolume", m_effectsVolume);
			PlayerPrefs.Save();
		}
	}
	
	private bool m_haveHints;
	public bool HaveHints
	{
		get { return m_haveHints; }
		// Stored as 1 for true and 0 for false.
		set { m_haveHints = value; PlayerPrefs.SetInt("HaveHints", m_haveHints ? 1:0); }
	}
	public delegate void OnHintsChangeDelegate(bool value);
	/// <summary>
	/// Called by OnHaveHintsChange with the new value after it is stored; left null when nothing
	/// listens.
	/// </summary>
	public OnHintsChangeDelegate onHintschangeDelegate;
	
	private bool m_showLegend;
	public bool ShowLegend
	{
		get { return m_showLegend; }
		set { m_showLegend = value; PlayerPrefs.SetInt("ShowLegend", m_showLegend ? 1:0); PlayerPrefs.Save(); }
	}
	
	#region MonoBehaviour
	
	void Awake() {
		Init();
	}
	
	#endregion
	
	public void ReInit() {
		Init();
	}
	
	private void Init() {
		// Defaults apply when a key is absent: both volumes 0.5, hints and legend on.
		m_musicVolume = PlayerPrefs.GetFloat("MusicVolume", 0.5f);
		m_effectsVolume = PlayerPrefs.GetFloat("EffectsVolume", 0.5f);
		m_haveHints = PlayerPrefs.GetInt("HaveHints", 1) == 0 ? false : true;
		m_showLegend = PlayerPrefs.GetInt("ShowLegend", 1) == 0 ? false : true;
		Text.ChangeLanguage(Text.GetCurrentLanguage());
	}
	
	void OnEnable()
	{
		if(GameUtility.GetGamePlayer()!=null) UpdateUI();
	}
	
	private void OnMusicVolumeChange(float musicValue) {
		MusicVolume = musicValue;
		// SoundService is notified only after the new value is stored and saved.
		Service.Get<SoundService>().OnMusicVolumeChanged();
	}
	
	private void OnEffectsVolumeChange(float effectsValue) {
		EffectsVolume = effectsValue;
		Service.Get<SoundService>().OnSFXVolumeChanged();
	}
	
	private void OnHaveHintsChange(bool isChecked) {
		HaveHints = isChecked;
		
		if(onHintschangeDelegate!=null) onHintschangeDelegate.Invoke(isChecked);
	}
	
	private void OnShowLegendChange(bool isChecked) {
		ShowLegend = isChecked;
	}
	
	private void UpdateUI() {		
		WaveManager cWM = FindObjectOfType(typeof(WaveManager)) as WaveManager;
		m_headerLabel.text = string.Format(Text.Get("BATTLE_WAVE"), cWM.CurrentWaveId.ToString(), cWM.TotalWaves.ToString());
		
		BattleData data = GameUtility.GetGamePlayer().battleData;
		// InitStarGrading runs before GetLevelStats and before star_grade is read below.
		data.InitStarGrading();
		
		MLevelStats stats = data.GetLevelStats();
		
		bool achieved2 = false;
		bool achieved3 = false;
		
		// will be null if does not exist in rewards
		Rewards rewards = GameUtility.GetGamePlayer().GetReward(stats.ID);
		if (rewards != null)
		{
			// Star one's sprite is set here only; the in-battle checks below cover stars two and
			// three.
			if (rewards.cond1)
				m_achievementStars[0].spriteName = "star_orange";
			
			if (rewards.cond2)
			{
				m_achievementStars[1].spriteName = "star_orange";
				achieved2 = true;
			}
			
			if (rewards.cond3)
			{
				m_achievementStars[2].spriteName = "star_orange";
				achieved3 = true;
			}
		}
		
		// A star turns orange from live progress unless its objective is KILL_BOSS_WITHIN_MOVES;
		// otherwise it turns grey unless rewards already marked it achieved.
		if (data.star_grade.STAR_TWO && data.star_grade.STAR2OBJECTIVE != BattleData.STAR_OBJECTIVE.KILL_BOSS_WITHIN_MOVES)
			m_achievementStars[1].spriteName = "star_orange";
		else if (!achieved2)
			m_achievementStars[1].spriteName = "star_grey";

		if (data.star_grade.STAR_THREE && data.star_grade.STAR3OBJECTIVE != BattleData.STAR_OBJECTIVE.KILL_BOSS_WITHIN_MOVES)
			m_achievementStars[2].spriteName = "star_orange";
		else if (!achieved3)
			m_achievementStars[2].spriteName = "star_grey";

		m_achievementLabels[0].text = Text.Get("STAR_GRADING_99");
		
		// The '*' in the text becomes Star2Value; for example Star2Value 10 with m_starProgress[0]
		// at 4 appends " (4/10)", but only while the star is unachieved and its objective is none
		// of the three excluded kinds.
		m_achievementLabels[1].text = Text.Get("STAR_GRADING_" + stats.Star2Type).Replace("*", stats.Star2Value.ToString());
		if (stats.Star2Value > 0 && !achieved2 && data.star_grade.STAR2OBJECTIVE != BattleData.STAR_OBJECTIVE.KILL_BOSS_WITH_X_OR_LESS_STAR_UNITS &&
				data.star_grade.STAR2OBJECTIVE != BattleData.STAR_OBJECTIVE.KILL_BOSS_WITHIN_MOVES &&
				data.star_grade.STAR2OBJECTIVE != BattleData.STAR_OBJECTIVE.WIN_WITH_X_OR_MORE_HP_LEFT)
				m_achievementLabels[1].text += " (" + data.star_grade.m_starProgress[0] + "/" + stats.Star2Value.ToString() + ")";
		
		// Star three works the same way, with its progress in m_starProgress[1].
		m_achievementLabels[2].text = Text.Get("STAR_GRADING_" + stats.Star3Type).Replace("*", stats.Star3Value.ToString());
		if (stats.Star3Value > 0 && !achieved3 && data.star_grade.STAR3OBJECTIVE != BattleData.STAR_OBJECTIVE.KILL_BOSS_WITH_X_OR_LESS_STAR_UNITS &&
				data.star_grade.STAR3OBJECTIVE != BattleData.STAR_OBJECTIVE.KILL_BOSS_WITHIN_MOVES &&
				data.star_grade.STAR3OBJECTIVE != BattleData.STAR_OBJECTIVE.WIN_WITH_X_OR_MORE_HP_LEFT)
				m_achievementLabels[2].text += " (" + data.star_grade.m_starProgress[1] + "/" + stats.Star3Value.ToString() + ")";
		
		// For both Chinese languages, labels 1 and 2 get ConstraintSize(0,0).
		if(Text.GetCurrentLanguage() == TextLanguage.SIMPLIFIEDCHINESE ||
			Text.GetCurrentLanguage() == TextLanguage.TRADITIONALCHINESE){
			m_achievementLabels[1].ConstraintSize(0,0);
			m_achievementLabels[2].ConstraintSize(0,0);
		}
	}

}
