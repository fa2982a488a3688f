/*
 * Sets up a balloon when InitBalloonScore is called: it picks one of three tint colors for the
 * balloon's third child and a weighted random score from 1 to 8, shown by a sprite. rd is created
 * in Awake, so InitBalloonScore must run after Awake.
 */
using System;
using UnityEngine;

public class ARBalloonInit : MonoBehaviour
{
    /// <summary>
    /// HitScore
    /// </summary>
    [SerializeField]
    public int hit_score { get; private set; }
    /// <summary>
    /// target_colorid
    /// </summary>
    [SerializeField]
    public int target_color_id { get; private set; }

    [SerializeField]
    private Sprite[] score_num_sp;
    [SerializeField]
    private SpriteRenderer ballon_score_render;

    private com.zalbevia.f09.ar.ARBallonGame game_parent;

    private System.Random rd;
    private Color m_color;
    void Awake()
    {
        rd = new System.Random(Guid.NewGuid().GetHashCode());
    }
    // Start is called before the first frame update
    void Start()
    {

    }
    public void InitBalloonScore()
    {
        BalloonRandom();
        hit_score = randomScoreGenerate();
        // Scores start at 1, so score_num_sp needs at least eight sprites, with index 0 for score
        // 1.
        ballon_score_render.sprite = score_num_sp[hit_score - 1];
    }
    private void BalloonRandom()
    {
        // Index 0 gives red-orange, 1 yellow and 2 green; target_color_id keeps the same index.
        var color_id = rd.Next(0, 3);
        target_color_id = color_id;
        if (color_id == 0)
        {
            m_color = new Color(255 / 255f, 36 / 255f, 0 / 255f, 1f);
        }
        else if (color_id == 1)
        {
            m_color = new Color(255 / 255f, 240 / 255f, 0 / 255f, 1f);
        }
        else
        {
            m_color = new Color(85 / 255f, 250 / 255f, 53 / 255f, 1f);
        }
        transform.GetChild(2).GetComponent<MeshRenderer>().material.color = m_color;
    }

    private int randomScoreGenerate()
    {
        // Rolls 0 to 99; scores 1 to 8 get 6, 11, 15, 18, 18, 15, 11 and 6 percent, so a roll of
        // 40 gives 4.
        var score = rd.Next(0, 100);
        if (score < 6)
        {
            return 1;
        }
        else if (score >= 6 && score < 17)
        {
            return 2;
        }
        else if (score >= 17 && score < 32)
        {
            return 3;
        }
        else if (score >= 32 && score < 50)
        {
            return 4;
        }
        else if (score >= 50 && score < 68)
        {
            return 5;
        }
        else if (score >= 68 && score < 83)
        {
            return 6;
        }
        else if (score >= 83 && score < 94)
        {
            return 7;
        }
        else
        {
            return 8;
        }
    }
}
