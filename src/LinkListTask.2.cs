/*
 * Runs a singly linked chain of LinkTask nodes one after another inside one coroutine on the base
 * Task's MonoBehaviour. m_current is the running head and m_tail the append point, and each
 * addTask overload wraps or splices its argument onto the tail. Each frame the loop mirrors this
 * task's pause flag onto the current node and, once that node stops running, moves on to its
 * successor.
 */
using UnityEngine;
using System.Collections;

public class LinkListTask : EvbeDor.Task {
	private LinkTask m_current;
	private LinkTask m_tail;

	//コンストラクタ
	public LinkListTask(MonoBehaviour monoClass)
		: base(monoClass) {
		m_current = null;
		m_tail = null;
	}

	//現在実施中のLinkTask
	public LinkTask current { get { return m_current; } }
	//リストの最後のLinkTask
	public LinkTask tail { get { return m_tail; } }

	/// <summary>
	/// Empty only when both the head and the tail are null.
	/// </summary>
	public bool isEmpty { get { return (m_current == m_tail && m_tail == null); } }

	//開始処理
	public override void Start() {
		m_running = true;
		m_monoClass.StartCoroutine(DoTask());
	}

	//リストのタスクを順番に実行するコルーチン
	protected override IEnumerator DoTask()
	{ 
		// With nothing queued the coroutine ends at once and clears the running flag.
		if (m_current == null) {
			m_running = false;
			yield break;
		}
		m_current.Start();
		while (m_running) {
			if(m_current.Running){ //タスクが実行中だったら
				if(m_paused){ //一時停止中だったら
					m_current.Pause(); //current(実行中のタスク)を一時停止する
				}else{ //一時停止中ではない場合
					m_current.UnPause(); //current(実行中のタスク)の一時停止を解除する
				}
			}else{ //タスクが完了していた場合
				// A finished node is not advanced past while paused, so unpausing resumes with the
				// next node.
				if(m_paused){ //一時停止中の場合
					//何もせず次のフレームまで待つ（つまり、この状況で停止する）
				}else{ //一時停止中ではない場合
					if(m_current.next != null){ //次のタスクがあった場合
						LinkTask previous = m_current; //currentを待避
						m_current = m_current.next; //currentを次のタスクに変更する
						previous.next = null; //currentの次のタスクをクリア
						m_current.Start(); //currentをスタートさせる
					}else{ //次のタスクがなかった場合
						m_running = false; //タスクを停止させるフラグをオンに（この後LinkListTask自体が停止する）
					}
				}
			}
			yield return null;
		}
		//上のwhileループを抜けた後の処理
		if (m_current.Running) { //currentがまだ実行中だったら
			m_current.Kill(); //currentを終了させる
			yield return null; //一フレーム待つ
		}
	}

	//LinkedTaskを作成して、リストに追加する
	public void addTask(EvbeDor.Task task) {
		//パラメーターの有効チェック
		if (task == null)
			return;
		//EvbeDor.TaskをLinkTaskでラップ
		LinkTask linkTask = new LinkTask(task);
		//リストの最後があればリストの最後を最後の要素にする
		if (m_tail != null) {
			m_tail.setNext(linkTask);
			m_tail = linkTask;
		} else {
			//そうじゃなかったら先頭と末尾に指定されたリンクタスクを設定する
			m_current = linkTask;
			m_tail = linkTask;
		}
	}

	//LinkListTaskの内容をリストに追加する
	public void addTask(LinkListTask linkListTask) {
		//パラメーターの有効チェック
		if (linkListTask == null || linkListTask.isEmpty)
			return;
		//リストの最後があればリストの最後を最後の要素にする
		if (m_tail != null) {
			// Splices the other list's own nodes rather than copies, so both lists share them and
			// the other list's tail node gains this list's later appends.
			m_tail.setNext(linkListTask.current);
			m_tail = linkListTask.tail;
		} else {
			//そうじゃなかったら先頭と末尾に指定されたリンクタスクを設定する
			m_current = linkListTask.current;
			m_tail = linkListTask.tail;
		}
	}

	//LinkTaskをリストに追加する
	public void addTask(LinkTask linkTask) {
		//パラメーターの有効チェック
		if (linkTask == null)
			return;
		//リストの最後があればリストの最後を最後の要素にする
		if (m_tail != null) {
			m_tail.setNext(linkTask);
			m_tail = linkTask;
		} else { //そうじゃなかったら先頭と末尾に指定されたリンクタスクを設定する
			m_current = linkTask;
			m_tail = linkTask;
		}
	}

	//IEnumeratorをLinkListTaskに追加する
	public void addTask(IEnumerator coroutine) {
		//パラメーターの有効チェック
		if (coroutine == null)
			return;
		//コルーチンから、LinkTaskを作成
		LinkTask linkTask = new LinkTask(m_monoClass, coroutine);
		//リストの最後があればリストの最後を最後の要素にする
		if (m_tail != null) {
			m_tail.setNext(linkTask);
			m_tail = linkTask;
		} else {
			//そうじゃなかったら先頭と末尾に指定されたリンクタスクを設定する
			m_current = linkTask;
			m_tail = linkTask;
		}
	}
}
