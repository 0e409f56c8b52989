/*
 * Update adds frame time until a second has built up. It then kills every HOTween Sequence whose
 * target list is empty or holds a target equal to null, which includes Unity objects already
 * destroyed.
 */
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using Holoville.HOTween.Core.Singletons;
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Hotweencleanupの拡張クラス
/// </summary>
///	一定期間ごとに不正なタイムラインがあったら掃除する
/// 例:終了したときにタイムラインにnullが残っているとか。。。
public class HOTweenCleanUp : MonoBehaviour
{
	private float m_time = 0;

	/// <summary>
	/// 更新
	/// </summary>
	void Update () {

		// 一秒毎
		m_time += Time.deltaTime;
		if (m_time < 1) {
			return;
		}
			
		// タイムラインを全て取る
		List<IHOTweenComponent> timelines = HOTween.GetAllTweens ();
		foreach (IHOTweenComponent timeline in timelines) {
			if (!(timeline is Sequence)) {
				continue;
			}

			bool isClean = false;

			Sequence sequence = (Sequence)timeline;
			List<object> targets = sequence.GetTweenTargets ();
			// A Sequence with no targets is killed as well.
			if (targets == null || targets.Count == 0) {
				isClean = true;
			} else {
				// 指定先が一致していたらクリーンする
				foreach (var target in targets) {
				    if (target.Equals (null)) {
					    isClean = true;
					    break;
				    }
				}
			}
			
			// これはもう逝ってよし
			if (isClean) {
				sequence.Kill ();
			}
        }
		// Reset to zero rather than subtracting one, so any time past the second is dropped.
		m_time = 0;
	}
}
