/*
 * Sound helpers on SoundComponent. PlaySound maps a sound id to its DRSound row, plays the row's
 * .wav asset in the row's sound group at its priority, and returns the serial id. Mute sets a
 * named group's mute flag. A missing table, row or group logs a warning, and PlaySound then
 * returns null.
 */
using GameFramework.DataTable;
using GameFramework.Sound;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public static class SoundExtension
    {
        /// <summary>
        /// 按声音配置表播放声音。
        /// </summary>
        /// <returns>声音的序列编号，未播放时为空。</returns>
        public static int? PlaySound(this SoundComponent soundComponent, int soundId, Entity bindingEntity = null, object userData = null)
        {
            IDataTable<DRSound> dtSound = GameEntry.DataTable.GetDataTable<DRSound>();
            // A missing table is handled like a missing row.
            DRSound drSound = dtSound == null ? null : dtSound.GetDataRow(soundId);
            if (drSound == null)
            {
                Log.Warning("Can not load sound '{0}' from data table.", soundId.ToString());
                return null;
            }

            return soundComponent.PlaySound(AssetUtility.GetSoundAsset(drSound.AssetName), drSound.SoundGroupName, drSound.Priority, userData);
        }

        /// <summary>
        /// 设置声音组是否静音。
        /// </summary>
        public static void Mute(this SoundComponent soundComponent, string soundGroupName, bool mute)
        {
            ISoundGroup soundGroup = soundComponent.GetSoundGroup(soundGroupName);
            if (soundGroup == null)
            {
                Log.Warning("Sound group '{0}' is invalid.", soundGroupName);
                return;
            }

            soundGroup.Mute = mute;
        }
    }
}
