/*
 * Runs an Electromagnetic_Laser component on the same object from global framework events and the
 * per-frame update. Initialize subscribes to three events and Shutdown stops the laser and
 * unsubscribes, so the two calls must be paired. Each frame, OnUpdate passes the elapsed time and
 * the cached level speed to the laser, except while the drone's DroneLaser reports DroneDestroy.
 * Speed events refresh that cache, and a game-over completion event stops the laser. Both reset
 * paths clear the laser flag and reset the laser.
 */
using DroneProgramming;
using GameFramework.Event;
using GameMain;
using UnityEngine;
namespace LevelProgramming
{
    public class ElectromagneticGunBlock : Block
    {
        /// <summary>
        /// Read through SetLaser; both InitializeProperties and ResetBlockProperties set it back to
        /// false.
        /// </summary>
        private bool m_setLaser;
        private Transform t_drone;
        private bool m_GameOver;
        public bool SetLaser { get { return m_setLaser; } }
        /// <summary>
        /// Speed multiplier passed to the laser each frame; it starts at 1, then
        /// InitializeProperties and each speed event replace it.
        /// </summary>
        private float m_LevelGameSpeed = 1f;
        public override void Initialize(Transform drone)
        {
            base.Initialize(drone);
            m_GameOver = false;
            t_drone = drone;
            GameEntry.Event.Subscribe(EmbedCommandEventArgs.EventId, OnEmbedCommand);
            GameEntry.Event.Subscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
            GameEntry.Event.Subscribe(InteractiveCompleteEventArgs.EventId, OnInteractiveComplete);
        }
        public override void Shutdown()
        {
            base.Shutdown();
            GetComponent<Electromagnetic_Laser>()?.StopLaser();
            GameEntry.Event.Unsubscribe(EmbedCommandEventArgs.EventId, OnEmbedCommand);
            GameEntry.Event.Unsubscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
            GameEntry.Event.Unsubscribe(InteractiveCompleteEventArgs.EventId, OnInteractiveComplete);
        }
        public override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            // While DroneDestroy is true, the laser gets no OnUpdateGF calls.
            if (t_drone.GetComponent<DroneLaser>().DroneDestroy)
                return;
            GetComponent<Electromagnetic_Laser>().OnUpdateGF(elapseSeconds, m_LevelGameSpeed);
        }
        private void OnUpdateLevelGameSpeed(object sender, GameEventArgs e)
        {
            UpdateLevelGameSpeedEventArgs args = e as UpdateLevelGameSpeedEventArgs;
            if (args == null)
                return;
            m_LevelGameSpeed = args.GameSpeed;
        }
        private void OnEmbedCommand(object sender, GameEventArgs e)
        {
            if (!(e is EmbedCommandEventArgs) || !Interactive)
                return;
            if (!Interactive)
            {
                FireInteractiveCompleteEventArgs(false, false);
            }
        }
        protected override void InitializeProperties()
        {
            m_setLaser = false;
            // The null-conditional skips the reset when the object has no Electromagnetic_Laser
            // component.
            GetComponent<Electromagnetic_Laser>()?.ResetLaser();
            m_InteractComplete = false;
            // Takes the current global level speed, so the laser starts at the active speed
            // instead of the default 1.
            m_LevelGameSpeed = LevelGameUtility.LevelGameSpeed;
        }
        public override void ResetBlockProperties()
        {
            // Also resets the drone's DroneLaser state; t_drone is only assigned in Initialize, so
            // before that this step is skipped.
            t_drone?.GetComponent<DroneLaser>().ResetInfo();
            m_GameOver = false;
            m_setLaser = false;
            GetComponent<Electromagnetic_Laser>()?.ResetLaser();
            base.ResetBlockProperties();
        }
        public override void UpdateInteractionPerformance(Direction direction, ref bool keepMoving)
        {
            base.UpdateInteractionPerformance(direction, ref keepMoving);
            // The base result is overwritten: the drone keeps moving through this block only when
            // Flyable is true.
            keepMoving = Flyable;
        }
        void OnInteractiveComplete(object sender, GameEventArgs e)
        {
            InteractiveCompleteEventArgs interactiveCompleteEventArgs = e as InteractiveCompleteEventArgs;
            // Every InteractiveComplete event updates m_GameOver, whatever its sender, because the
            // subscription is global.
            m_GameOver = interactiveCompleteEventArgs.GameOver;
            if (m_GameOver)
            {
                GetComponent<Electromagnetic_Laser>()?.StopLaser();
            }
        }
        public void DiamondCollectionAnimation()
        {
            // Fires a collect-items update in which every argument is 0 except the last, which is
            // 1.
            FireUpdateCollectItemsEventArgs(0, 0, 0, 0, 0, 0, 0, 0, 0, 1);
        }
    }
}
