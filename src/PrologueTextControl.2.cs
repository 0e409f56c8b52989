/*
 * A prologue step that types out localized lines one character at a time, stacking each line below
 * the one before, then waits a reader delay. Its fade task lowers the alpha of all child widgets
 * to zero over m_fadeOutDuration, then deactivates the object. m_textObjects and m_textKeyList are
 * paired by index, so the key list needs at least as many entries. m_startY carries the y position
 * from one line to the next. tapToContinue finishes the current line at once and can cut the
 * reader delay short.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;

public class PrologueTextControl : PrologueStepControl
{
	[SerializeField] GameObject[] m_textObjects;
	[SerializeField] string[] m_textKeyList;
	
	[SerializeField] float m_textYOffset = 0.5f;
	[SerializeField] float m_showCharactorDelay = 0.1f;
	[SerializeField] float m_fadeOutDuration = 1;
	[SerializeField] float m_delayForReader = 3;
		
	bool m_instantShowText = false;
	bool m_userSkipReaderDelay = false;
	Task m_readerDelayTask = null;
	float m_startY;
	
	void Start () {
		
	}
	
	void Update () {
	}
	
	void OnEnable(){
	}
	
	public override Task generateFadeTask(MonoBehaviour mono){
		return new Task(mono, fadeOutFlow());
	}
	
	public override Task generateMainTask(MonoBehaviour mono){
		SeriesTasks textTask = new SeriesTasks(mono);
		
		m_startY = 0;
		
		for (int i = 0; i < m_textObjects.Length; i++)
		{
			if (i == 0)
				m_startY = m_textObjects[0].transform.localPosition.y;
			textTask.addTask(showTextFlow(m_textObjects[i], Text.Get(m_textKeyList[i])));
		}
		
		// With no text objects there is no main task, and null is returned.
		if (textTask.taskCnt > 0){
			m_readerDelayTask = new Task(mono, readerDelayFlow());
			textTask.addTask(m_readerDelayTask);
			return textTask;
		}
		return null;
	}
	
	IEnumerator fadeOutFlow(){
		float time = 0;
		float currentAlpha = 1;
		
		while (time < m_fadeOutDuration){
			float delta = Time.deltaTime;
			
			foreach(UIWidget widget in GetComponentsInChildren<UIWidget>()){
				// Alpha is 1 - time / duration: with a 1 s duration and 0.25 s elapsed, alpha is
				// 0.75.
				widget.color = new Color(widget.color.r, widget.color.g, widget.color.b, 1 - time/m_fadeOutDuration); 
			}
			
			time += delta;
			yield return null;
		}
		gameObject.SetActive(false);
	}
	
	IEnumerator readerDelayFlow(){
		float time = 0;
		while (time < m_delayForReader && !m_userSkipReaderDelay){
			time += Time.deltaTime;
			yield return null;
		}
	}
	
	IEnumerator showTextFlow(GameObject textObject, string textStr){	
		
		UILabel label = textObject.GetComponent<UILabel>();
		textObject.transform.localPosition = new Vector3 (textObject.transform.localPosition.x, m_startY, textObject.transform.localPosition.z);
		
		int currentDisplayStringLength = 1;
		
		// The full text is set briefly only to read processedText, NGUI's wrapped form with the
		// inserted line breaks. The label is then cleared for typing.
		label.text = textStr;
		string processedText = label.processedText;
		label.text = string.Empty;
		string output = string.Empty;
		int stringIndex = 0;
		
		while (output.Length < processedText.Length && !m_instantShowText){
			
			output += processedText[stringIndex];
			
			// A line break is appended without showing it or waiting, so breaks cost no typing
			// delay.
			if (processedText[stringIndex] == '\n'){
				//Lable will regard "\n" as one character
				++stringIndex;
				continue;
			}
			else{
				label.text = output;
				++stringIndex;
			}
			
			float timer = 0;
			while (timer < m_showCharactorDelay && !m_instantShowText){
				timer += Time.deltaTime;
				yield return null;
			}
		}
		
		// The whole string is shown whether typing finished or was skipped. Clearing the flag
		// means a tap skips only the current line.
		showAllText(textObject, textStr);
		m_instantShowText = false;
		
		Bounds textBound = NGUIMath.CalculateRelativeWidgetBounds(textObject.transform.parent, textObject.transform);
		m_startY -= (textBound.extents.y*2 + m_textYOffset);
		yield return null;
	}
	
	void showAllText(GameObject textObject, string textStr){
		UILabel label = textObject.GetComponent<UILabel>();
		label.text = textStr;
	}
	
	void tapToContinue(){
		m_instantShowText = true;
		// The delay is skipped only if the tap comes while the reader-delay task is running.
		if (m_readerDelayTask != null && m_readerDelayTask.Running)
			m_userSkipReaderDelay = true;
	}
}
