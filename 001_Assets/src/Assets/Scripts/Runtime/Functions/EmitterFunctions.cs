/*
 * Drives laser beam effects on LineRenderer components as extension methods, building one DOTween
 * sequence per renderer that grows the beam's head point outward and then its tail point after it.
 * Sequences live in LaserDict and rates in FrequencyDict. Both are static and keyed by the
 * renderer's GetHashCode, so all renderers share one registry. SetFrequency stores a rate and
 * starts an endless beam, the callback overload of FireLaser reads that stored rate for a single
 * pass, and the duration overload caps its loop count by the cycles that fit the duration.
 * TogglePause, StopLaser and Clear act on the stored sequences.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DroneProgramming
{
    /// <summary>
    /// 发射器函数域
    /// </summary>
    public static class EmitterFunctions
    {
        /// <summary>
        /// 激光器字典
        /// </summary>
        private static readonly Dictionary<int, Sequence> LaserDict = new Dictionary<int, Sequence>();
        
        /// <summary>
        /// 激光器频率字典
        /// </summary>
        private static readonly Dictionary<int, int> FrequencyDict = new Dictionary<int, int>();

        /// <summary>
        /// 更新激光器字典
        /// </summary>
        /// <param name="hashCode"></param>
        /// <param name="sequence"></param>
        private static void UpdateDict(int hashCode, Sequence sequence)
        {
            // Overwrites rather than adds when the renderer already has an entry, because
            // Dictionary.Add would throw on a duplicate key; each renderer keeps only its latest
            // sequence.
            if (LaserDict.ContainsKey(hashCode))
            {
                LaserDict[hashCode] = sequence;
            }
            else
            {
                LaserDict.Add(hashCode, sequence);
            }
        }

        /// <summary>
        /// 切换激光器状态(暂停 or 播放)
        /// </summary>
        /// <param name="lineRenderer"></param>
        public static void TogglePause(this LineRenderer lineRenderer)
        {
            // Renderers with no stored sequence, or a null one, are left untouched; otherwise
            // DOTween's TogglePause flips the sequence between playing and paused.
            var hashCode = lineRenderer.GetHashCode();
            
            if (!LaserDict.ContainsKey(hashCode))
            {
                return;
            }

            var sequence = LaserDict[hashCode];
            
            if (sequence == null)
            {
                return;
            }
            
            sequence.TogglePause();
        }

        /// <summary>
        /// 销毁补间动画
        /// </summary>
        /// <param name="lineRenderer"></param>
        private static void Kill(this LineRenderer lineRenderer)
        {
            // Kills the stored tween but leaves the dictionary entry in place, still pointing at
            // the killed sequence.
            var hashCode = lineRenderer.GetHashCode();
            
            if (!LaserDict.ContainsKey(hashCode))
            {
                return;
            }

            var sequence = LaserDict[hashCode];
            
            if (sequence == null)
            {
                return;
            }
            
            sequence.Kill();
        }

        /// <summary>
        /// 清理资源
        /// </summary>
        public static void Clear()
        {
            // Kills each stored sequence before emptying both dictionaries, so no tween keeps
            // writing to a renderer the registry no longer tracks; afterwards FireLaser falls back
            // to a frequency of 1.
            foreach (var sequence in LaserDict.Values)
            {
                if (sequence != null)
                {
                    sequence.Kill();
                }
            }

            LaserDict.Clear();
            
            FrequencyDict.Clear();
        }

        /// <summary>
        /// 发射激光
        /// </summary>
        /// <param name="lineRenderer"></param>
        /// <param name="frequency"></param>
        /// <param name="OnCompleteCallback"></param>
        public static void SetFrequency(this LineRenderer lineRenderer, int frequency = 1, Action OnCompleteCallback = null)
        {
            // 发射激光
            FireLasers(lineRenderer, frequency);

            // 更新频率
            var hashCode = lineRenderer.GetHashCode();
            
            // The beam is restarted with the new rate before the rate is recorded, and the
            // callback runs at once in both branches, right after the sequence starts, because
            // this sequence loops without end.
            if (FrequencyDict.ContainsKey(hashCode))
            {
                FrequencyDict[hashCode] = frequency;
                
                OnCompleteCallback?.Invoke();
            }
            else
            {
                FrequencyDict.Add(hashCode, frequency);
                
                OnCompleteCallback?.Invoke();
            }
        }

        /// <summary>
        /// 发射激光
        /// </summary>
        /// <param name="lineRenderer"></param>
        /// <param name="frequency"></param>
        private static void FireLasers(this LineRenderer lineRenderer, int frequency = 1)
        {
            // The object is activated first so the beam is visible while the tween runs; StopLaser
            // is what hides it again.
            lineRenderer.gameObject.SetActive(true);

            var hashCode = lineRenderer.GetHashCode();
            
            var startDelay = 0.05f;
            
            // length is the beam reach along Vector3.forward in the renderer's position space;
            // startDelay is how far the tail lags the head at frequency 1.
            int length = 30;
            
            Sequence sequence;
            
            // A running sequence for this renderer is killed before a fresh one is built, so two
            // sequences never drive the same points; UpdateDict stores the new one in either
            // branch.
            if (LaserDict.ContainsKey(hashCode))
            {
                LaserDict[hashCode].Kill();
                sequence = LaserDict[hashCode] = DOTween.Sequence();
            }
            else
            {
                sequence = DOTween.Sequence();
            }
            
            // Both points collapse to the origin so every fire starts from a zero-length beam.
            lineRenderer.SetPosition(0, Vector3.zero);
            
            lineRenderer.SetPosition(1, Vector3.zero);
            
            // Worked example at frequency 2: fluxDuration = 0.5 s, startDelay = 0.05 / 2 = 0.025
            // s, updateDuration = (0.5 - 0.025) / 2 = 0.2375 s. The head reaches 30 units at
            // 0.2375 s and the tail arrives at 0.2625 s; the 0.5 s scale tween sets the cycle
            // length, so the beam rests as a point at the tip until the loop restarts.
            var fluxDuration = 1f / frequency;
            
            startDelay /= frequency;
            
            // Head and tail share one duration over the same 30-unit path, so they move at equal
            // speed and the beam keeps a fixed length while both move: at frequency 1, 30 / 0.475
            // × 0.05 ≈ 3.16 units, and the same at frequency 2.
            var updateDuration = (fluxDuration - startDelay) / 2f; // 两条射线发射速度保持一致
            
            //发射器缩放
            sequence.Join(lineRenderer.transform.DOScale(Vector3.one, fluxDuration));
            
            //射线向前发射
            sequence.Join(lineRenderer.LineRendererTween(1, Vector3.zero, Vector3.forward * length, updateDuration));
            
            //射线回收
            sequence.Insert(startDelay, lineRenderer.LineRendererTween(0, Vector3.zero, Vector3.forward * length, updateDuration));
            
            //循环次数
            sequence.SetLoops(-1);
            
            //播放动画
            sequence.Play();

            //更新激光器字典
            UpdateDict(hashCode, sequence);
        }

        /// <summary>
        /// 发射激光器
        /// </summary>
        /// <param name="lineRenderer">激光ray</param>
        /// <param name="OnCompleteCallback">发射完毕回调</param>
        public static void FireLaser(this LineRenderer lineRenderer, Action OnCompleteCallback = null)
        {
            lineRenderer.gameObject.SetActive(true);

            var hashCode = lineRenderer.GetHashCode();
            
            // Only SetFrequency writes FrequencyDict, so a renderer never given a rate plays a 1 s
            // cycle.
            var frequency = FrequencyDict.ContainsKey(hashCode) ? FrequencyDict[hashCode] : 1;

            var startDelay = 0.05f;

            int length = 30;

            Sequence sequence;
            
            if (LaserDict.ContainsKey(hashCode))
            {
                LaserDict[hashCode].Kill();
                sequence = LaserDict[hashCode] = DOTween.Sequence();
            }
            else
            {
                sequence = DOTween.Sequence();
            }
            
            lineRenderer.SetPosition(0, Vector3.zero);
            
            lineRenderer.SetPosition(1, Vector3.zero);
            
            var fluxDuration = 1f / frequency;
            
            startDelay /= frequency;
            
            var updateDuration = (fluxDuration - startDelay) / 2f; // 两条射线发射速度保持一致
            
            //发射器缩放
            sequence.Join(lineRenderer.transform.DOScale(Vector3.one, fluxDuration));
            
            //射线向前发射
            sequence.Join(lineRenderer.LineRendererTween(1, Vector3.zero, Vector3.forward * length, updateDuration));
            
            //射线回收
            sequence.Insert(startDelay, lineRenderer.LineRendererTween(0, Vector3.zero, Vector3.forward * length, updateDuration));
            
            //播放动画
            sequence.Play();

            // 动画发射完毕
            sequence.OnComplete(() =>
            {
                // Fires when the single, unlooped pass completes; a Kill from a later fire or from
                // StopLaser does not trigger it.
                OnCompleteCallback?.Invoke();
            });
            
            //更新激光器字典
            UpdateDict(hashCode, sequence);
        }

        /// <summary>
        /// 发射激光器
        /// </summary>
        public static void FireLaser(this LineRenderer lineRenderer, float duration, int loops, int frequency)
        {
            lineRenderer.gameObject.SetActive(true);
            
            var hashCode = lineRenderer.GetHashCode();

            var startDelay = 0.05f;

            int length = 30;

            // Both inputs are clamped to at least 1, so zero or negative values mean one loop at
            // one cycle per second.
            loops = loops <= 1 ? 1 : loops;

            frequency = frequency <= 1 ? 1 : frequency;
            
            Sequence sequence;
            
            if (LaserDict.ContainsKey(hashCode))
            {
                LaserDict[hashCode].Kill();
                sequence = LaserDict[hashCode] = DOTween.Sequence();
            }
            else
            {
                sequence = DOTween.Sequence();
            }
            
            lineRenderer.SetPosition(0, Vector3.zero);
            
            lineRenderer.SetPosition(1, Vector3.zero);

            var invokeInterval = 1f / frequency;

            // Loop count is capped by the whole cycles that fit in duration. Example: duration 2,
            // loops 5, frequency 2 gives invokeInterval 0.5 and loopInDuration = floor(2 / 0.5) =
            // 4, so the sequence plays 4 times; with loops 3 it plays 3.
            var loopInDuration = Mathf.FloorToInt(duration / invokeInterval);

            loops = loopInDuration >= loops ? loops : loopInDuration;
            
            startDelay /= frequency;
            
            var updateDuration = (invokeInterval - startDelay) / 2f; // 两条射线发射速度保持一致
            
            //发射器缩放
            sequence.Join(lineRenderer.transform.DOScale(Vector3.one, invokeInterval));
            
            //射线向前发射
            sequence.Join(lineRenderer.LineRendererTween(1, Vector3.zero, Vector3.forward * length, updateDuration));
            
            //射线回收
            sequence.Insert(startDelay, lineRenderer.LineRendererTween(0, Vector3.zero, Vector3.forward * length, updateDuration));
            
            //循环次数
            sequence.SetLoops(loops);
            
            //播放动画
            sequence.Play();
            
            //更新激光器字典
            UpdateDict(hashCode, sequence);
        }
        
        /// <summary>
        /// 射线补间
        /// </summary>
        /// <param name="lineRenderer"></param>
        /// <param name="index"></param>
        /// <param name="startValue"></param>
        /// <param name="endValue"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        private static Tween LineRendererTween(this LineRenderer lineRenderer, int index, Vector3 startValue, Vector3 endValue, float duration)
        {
            // The tween animates a captured local copy, and OnUpdate writes it into the chosen
            // point each frame, because LineRenderer positions are set by index. Linear easing
            // gives the constant speed the fire methods rely on for a fixed beam length.
            var tempValue = startValue;

            return DOTween.To(()=> tempValue, (value) => tempValue = value, endValue, duration)
                .SetEase(DG.Tweening.Ease.Linear)
                .OnUpdate(() =>
                {
                    lineRenderer.SetPosition(index, tempValue);
                });
        }

        /// <summary>
        /// 终止发射激光(一次性终止)
        /// </summary>
        public static void StopLaser(this LineRenderer lineRenderer, Action OnCompleteCallback = null)
        {
            // Kills any stored sequence without firing its OnComplete, hides the object, collapses
            // both points and then invokes the callback synchronously; the dictionary entry stays
            // until a later fire replaces it.
            var hashCode = lineRenderer.GetHashCode();
            
            if (LaserDict.ContainsKey(hashCode))
            {
                var sequence = LaserDict[hashCode];
                
                if (sequence != null)
                {
                    sequence.Kill();
                }
            }

            lineRenderer.gameObject.SetActive(false);

            lineRenderer.SetPosition(0, Vector3.zero);
            
            lineRenderer.SetPosition(1, Vector3.zero);

            OnCompleteCallback?.Invoke();
        }
    }
}
