/*
 * Balloon driven by ARBallonGame: InitBallon sets its colour model and score sprite, and its first
 * trigger contact reports the score to the game, removes the visuals, plays a burst and destroys
 * the object two seconds later.
 */
using UnityEngine;

namespace com.zalbevia.f09.ar
{
    public class Ballon : MonoBehaviour
    {
        [SerializeField] private GameObject[] ballon_prefabs;
        private GameObject ballon_target;

        [SerializeField] private GameObject ballon_boom_prefab;
        private GameObject ballon_boom_target;

        [SerializeField] private Sprite[] score_num_sp;
        [SerializeField] private SpriteRenderer ballon_score_render;

        
        private int hit_score;
        private int target_color_id;
        private ARBallonGame game_parent;

        [SerializeField] private GameObject ins_bullet_target;

        /// <summary>
        /// Must be called before any hit, since OnTriggerEnter uses game_parent. color_id indexes
        /// ballon_prefabs, and score 1 to 8 maps to sprite index 0 to 7.
        /// </summary>
        public void InitBallon(ARBallonGame game_parent, int color_id, int score)
        {
            this.game_parent = game_parent;
            hit_score = score;
            target_color_id = color_id;
            ballon_target = Instantiate(ballon_prefabs[target_color_id], ins_bullet_target.transform);
            ballon_score_render.sprite = score_num_sp[hit_score - 1];
        }

        private void OnTriggerEnter(Collider other)
        {
            // Disabling the collider first stops a second contact from scoring the same balloon
            // twice.
            GetComponent<BoxCollider>().enabled = false;

            game_parent.AddScoreQueue(target_color_id, hit_score);

            Destroy(ballon_target);

            Destroy(ballon_score_render.gameObject);

            Instantiate(ballon_boom_prefab, transform);

            // The delay leaves time for the burst to play. Until then the object stays in the
            // game's running list and keeps rising.
            Destroy(this.gameObject, 2.0f);
        }
    }
}
