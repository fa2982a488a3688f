/*
 * Balloon variant that picks its own colour and score when it starts, instead of taking them from
 * the game. Start tints the third child's mesh with one of three colours and shows a weighted
 * random score from 1 to 8 as a sprite. Its random source is seeded per instance in Awake.
 */
using UnityEngine;

namespace com.zalbevia.f09.ar
{
    public class BalloonScore : MonoBehaviour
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
        System.Random rd;

        [SerializeField] private GameObject ins_bullet_target; 

        private Color m_color;


        public void InitBallon(ARBallonGame game_parent, int color_id, int score)
        {
        }

        private void Awake()
        {       
            // A fresh Guid's hash gives each instance its own sequence, whereas time-based default
            // seeds can match for instances created close together.
            rd = new System.Random(System.Guid.NewGuid().GetHashCode());
        }

        private void Start()
        {
            BalloonRandom();
            InitBalloonScore();
        }

        public void InitBalloonScore()
        {
            // Sprites are indexed by score minus one, so eight are needed; a score of 8 uses index
            // 7.
            ballon_score_render.sprite = score_num_sp[randomScoreGenerate() - 1];
        }

        private void BalloonRandom()
        {
            int num_color= rd.Next(0, 3);
            if(num_color == 0)
                m_color = new Color((float)(85.0/255), (float)(250.0/255), (float)(53.0/255),1); //绿色
            else if (num_color == 1)
                m_color = new Color((float)(1), (float)(36.0 / 255), (float)(0), 1); //红色
            else
                m_color = new Color((float)(1), (float)(240.0 / 255), (float)(0), 1); //黄色

            // Needs at least three children, the third with a MeshRenderer. Reading .material
            // gives this renderer its own material instance, so the tint does not reach other
            // balloons.
            transform.GetChild(2).GetComponent<MeshRenderer>().material.color = m_color;
        }

        /// <summary>
        /// Uses the same weighting as the game's generator: rolls 0 to 5 give 1, 6 to 16 give 2,
        /// and so on up to 94 to 99, which give 8.
        /// </summary>
        private int randomScoreGenerate()
        {
            // 1 - 8
            int score_random = rd.Next(0, 100);
            if (score_random < 6)
            {
                return 1;
            }
            if (score_random >= 6 && score_random < 17)
            {
                return 2;
            }
            if (score_random >= 17 && score_random < 32)
            {
                return 3;
            }
            if (score_random >= 32 && score_random < 50)
            {
                return 4;
            }
            if (score_random >= 50 && score_random < 68)
            {
                return 5;
            }
            if (score_random >= 68 && score_random < 83)
            {
                return 6;
            }
            if (score_random >= 83 && score_random < 94)
            {
                return 7;
            }
            return 8;
        }
        private void OnTriggerEnter(Collider other)
        {
        }
    }
}
