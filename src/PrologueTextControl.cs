/*
 * Prologue step that types its labels one after another, placing each below the previous one, then
 * holds for a reading delay before the step ends. tapToContinue completes the current label at
 * once and ends a running reading delay early. The fade lowers the alpha of every child widget
 * before it deactivates the object.
 */
using UnityEngine;
using System.Collections;

using EvbeDor;

public class PrologueTextControl : PrologueStepControl
{
	[SerializeField]
	private GameObject[] m_textObjects;
	[SerializeField]
	private string[] m_textKeyList;

	private bool m_instantShowText = false;
	private bool m_userSkipReaderDelay = false;
	private Task m_readerDelayTask;
	private float m_startY = 0.0f;

	[SerializeField]
	private float m_textYOffset = 0.5f;
	[SerializeField]
	private float m_showCharactorDelay = 0.1f;
	[SerializeField]
	private float m_fadeOutDuration = 1.0f;
	[SerializeField]
	private float m_delayForReader = 3.0f;

	void Start ()
	{
	
	}
	
	void Update ()
	{
	
	}

	void OnEnable()
	{
	}

	public override Task generateFadeTask(MonoBehaviour mono)
	{
		return new Task(mono, fadeOutFlow());
	}

	public override Task generateMainTask(MonoBehaviour mono)
	{
		SeriesTasks tasks = new SeriesTasks(mono);

		// m_startY is the shared layout cursor: the first label's y becomes the baseline, and each
		// showTextFlow moves it down once its label finishes.
		m_startY = 0.0f;

		for(int i=0; i<m_textObjects.Length; ++i)
		{
			if(i == 0)
			{
				m_startY = m_textObjects[0].transform.localPosition.y;
			}
			
			// The localized string is fetched when the task is built, and m_textKeyList needs an
			// entry for every text object.
			tasks.addTask(showTextFlow(m_textObjects[i], Text.Get(m_textKeyList[i])));
		}

		// 読む時間が必要
		if(tasks.taskCnt > 0)
		{
			m_readerDelayTask = new Task(mono, readerDelayFlow());
			tasks.addTask(m_readerDelayTask);
			return tasks;
		}
		else
		{
			return null;
		}
	}

	private IEnumerator fadeOutFlow()
	{
		float time = 0;
		float currentAlpha = 1.0f;

		// Alpha falls linearly with elapsed time; with a 1 second duration and 0.25 s elapsed,
		// widgets get alpha 0.75.
		while(time < m_fadeOutDuration)
		{
			float deltaTime = Time.deltaTime;
			foreach(UIWidget widget in GetComponentsInChildren<UIWidget>())
			{
				widget.color = new Color(widget.color.r,
				                                    widget.color.g,
				                                    widget.color.b,
				                                    1.0f - (time / m_fadeOutDuration));
			}
			time += deltaTime;
			
			yield return null;
		}

		gameObject.SetActive(false);
	}

	private IEnumerator readerDelayFlow()
	{
		float time = 0;
		while(time < m_delayForReader && !m_userSkipReaderDelay)
		{
			time += Time.deltaTime;
			yield return null;
		}
	}

	private IEnumerator showTextFlow(GameObject textObject, string textStr)
	{
		UILabel label = textObject.GetComponent<UILabel>();

		textObject.transform.localPosition = new Vector3(textObject.transform.localPosition.x, m_startY, textObject.transform.localPosition.z);

		int currentDisplayStringLength = 1;
		
		// Assigning the text lets NGUI produce processedText, the wrapped form, so characters are
		// typed with their final line breaks; the label is then cleared.
		label.text = textStr;
		string processedText = label.processedText;
		label.text = string.Empty;
		
		string output = string.Empty;
		int stringIndex = 0;
		while(output.Length < processedText.Length && !m_instantShowText)
		{
			output += processedText[stringIndex];

			// Line breaks are appended with no delay and no label update.
			if(processedText[stringIndex] == '\n')
			{
				stringIndex++;
				continue;
			}
			else
			{
				label.text = output;
				stringIndex++;
				
				// wait for .x seconds before showing the next charactor
				float duration = 0;
				while(duration < m_showCharactorDelay && !m_instantShowText)
				{
					duration += Time.deltaTime;
					yield return null;
				}
			}
		}

		// Restoring the full string also completes a label whose typing a tap cut short, and
		// clearing the flag lets the next label type normally.
		showAllText(textObject, textStr);
		m_instantShowText = false;

		Bounds textBound = NGUIMath.CalculateRelativeWidgetBounds(textObject.transform.parent, textObject.transform);
		// Moves the cursor down by the label's full height plus m_textYOffset: a label 40 units
		// tall with an offset of 0.5 puts the next one 40.5 lower.
		m_startY -= (textBound.extents.y * 2 + m_textYOffset);

		yield return null;
	}

	private void showAllText(GameObject textObject, string textStr)
	{
		UILabel label = textObject.GetComponent<UILabel>();
		label.text = textStr;
	}

	private void tapToContinue()
	{
		m_instantShowText = true;

		if(m_readerDelayTask != null)
		{
			if(m_readerDelayTask.Running)
			{
				m_userSkipReaderDelay = true;
			}
		}
	}
}
