/*
 * Extension methods that run delayed or repeated callbacks as coroutines on a given MonoBehaviour.
 * Each public method declines to start on an inactive or disabled component and returns null.
 * Otherwise it returns the Coroutine so the caller can stop it. The private iterators do the
 * waiting through WaitForSeconds, which uses scaled time.
 */
using System;
using System.Collections;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 协程工具包
    /// </summary>
    public static class CoroutineUtility
    {
        /// <summary>
        /// 等待n秒后执行事件
        /// </summary>
        /// <param name="t"></param>
        /// <param name="seconds">等待时间</param>
        /// <param name="callback">事件</param>
        /// <typeparam name="T"></typeparam>
        public static Coroutine WaitSeconds<T>(this T t, float seconds, Action callback = null) where T : MonoBehaviour
        {
            // Callers get null instead of a Coroutine here, and the callback never runs.
            if (!t.isActiveAndEnabled)
            {
                return null;
            }

            // The coroutine belongs to t, so deactivating or destroying its GameObject ends it and
            // the callback is skipped.
            return t.StartCoroutine(WaitForSeconds(seconds, callback));
        }

        private static IEnumerator WaitForSeconds(float seconds, Action callback = null)
        {
            yield return new WaitForSeconds(seconds);

            callback?.Invoke();
        }

        /// <summary>
        /// 等待n秒后执行事件
        /// </summary>
        /// <param name="t"></param>
        /// <param name="seconds">等待时间</param>
        /// <param name="value">值</param>
        /// <param name="callback">事件</param>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="K"></typeparam>
        public static Coroutine WaitSeconds<T, K>(this T t, float seconds, K value = default, Action<K> callback = null)
            where T : MonoBehaviour where K : struct
        {
            if (!t.isActiveAndEnabled)
            {
                return null;
            }

            return t.StartCoroutine(WaitForSeconds(seconds, value, callback));
        }

        /// <summary>
        /// value is a struct captured when the coroutine starts, so later changes to the caller's
        /// variable are not seen by the callback.
        /// </summary>
        private static IEnumerator WaitForSeconds<K>(float seconds, K value = default, Action<K> callback = null) where K : struct
        {
            yield return new WaitForSeconds(seconds);

            callback?.Invoke(value);
        }

        /// <summary>
        /// 间隔执行某事件n次
        /// </summary>
        /// <param name="t"></param>
        /// <param name="times">次数</param>
        /// <param name="seconds">间隔次数</param>
        /// <param name="callback">事件</param>
        /// <typeparam name="T"></typeparam>
        public static Coroutine RepeatAction<T>(this T t, int times, float seconds, Action callback = null)
            where T : MonoBehaviour
        {
            if (!t.isActiveAndEnabled)
            {
                return null;
            }

            return t.StartCoroutine(RepeatAction(times, seconds, callback));
        }

        private static IEnumerator RepeatAction(int times, float seconds, Action callback = null)
        {
            var repeatTime = 0;
            // One WaitForSeconds instance is reused on every iteration rather than allocated per
            // loop.
            var waitForSeconds = new WaitForSeconds(seconds);
            while (repeatTime < times)
            {
                // The callback runs before the first wait: times 3 with 1 second fires at 0, 1 and
                // 2 seconds and the coroutine ends at 3, while zero or negative times fire
                // nothing.
                callback?.Invoke();
                repeatTime++;
                yield return waitForSeconds;
            }
        }
    }
}
