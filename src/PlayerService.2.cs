/*
 * Holds the music and effects volume and the hint and legend flags in memory and writes each
 * change to PlayerPrefs. Init, run from Awake and ReInit, reloads all four values with defaults of
 * 0.5 volume and both flags on, then reapplies the current language. The private change handlers
 * set the property first and then tell SoundService or the hints delegate.
 */
using UnityEngine;

public class PlayerService : EvbeDor.CSingleton {
	private float m_musicVolume;
	private float m_effectsVolume;
	private bool m_haveHints;
	private bool m_showLegend;
	
	// delegate used when hints state changes on/off
	public OnHintsChangeDelegate onHintschangeDelegate;
	
	public float MusicVolume
	{
		get
		{
			return m_musicVolume;
		}
		set
		{
			m_musicVolume = value;
			PlayerPrefs.SetFloat("MusicVolume", m_musicVolume);
			PlayerPrefs.Save();
		}
	}
	
	public float EffectsVolume
	{
		get
		{
			return m_effectsVolume;
		}
		set
		{
			m_effectsVolume = value;
			PlayerPrefs.SetFloat("EffectsVolume", m_effectsVolume);
			PlayerPrefs.Save();
		}
	}
	
	public bool HaveHints
	{
		get
		{
			return m_haveHints;
		}
		set
		{
			m_haveHints = value;
			// This setter does not call PlayerPrefs.Save, so the value reaches disk only when
			// PlayerPrefs is saved elsewhere.
			PlayerPrefs.SetInt("HaveHints", m_haveHints ? 1 : 0);
		}
	}
	
	public bool ShowLegend
	{
		get
		{
			return m_showLegend;
		}
		set
		{
			m_showLegend = value;
			PlayerPrefs.SetInt("ShowLegend", m_showLegend ? 1 : 0);
			PlayerPrefs.Save();
		}
	}
	
	public delegate void OnHintsChangeDelegate(bool value);
	
	void Awake()
	{
		Init();
	}
	
	public void ReInit() {
		Init();
	}
	
	private void Init()
	{
		m_musicVolume = PlayerPrefs.GetFloat("MusicVolume", 0.5f);
		m_effectsVolume = PlayerPrefs.GetFloat("EffectsVolume", 0.5f);
		// Any stored value other than 0 reads as true.
		m_haveHints = PlayerPrefs.GetInt("HaveHints", 1) == 0 ? false : true;
		m_showLegend = PlayerPrefs.GetInt("ShowLegend", 1) == 0 ? false : true;
		
		Text.ChangeLanguage(Text.GetCurrentLanguage());
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	private void OnMusicVolumeChange(float musicValue)
	{
		// The property is set before SoundService is told of the change, so the stored volume is
		// already updated by then.
		MusicVolume = musicValue;
		EvbeDor.Service.Get<SoundService>().OnMusicVolumeChanged();
	}
	
	private void OnEffectsVolumeChange(float effectsValue)
	{
		EffectsVolume = effectsValue;
		EvbeDor.Service.Get<SoundService>().OnSFXVolumeChanged();
	}
	
	private void OnHaveHintsChange(bool isChecked)
	{
		HaveHints = isChecked;
		
		// The delegate is optional; with no subscriber only the setting is stored.
		if(onHintschangeDelegate != null) {
			onHintschangeDelegate(isChecked);
		}
	}
	
	private void OnShowLegendChange(bool isChecked)
	{
		ShowLegend = isChecked;
	}
}
