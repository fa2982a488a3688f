/*
 * Turns the track about its own right axis while the saved startARGame flag is true, speeds it up
 * over time and spawns moving arrows at two points of a countdown. Start puts the track first
 * under the ARAvoiding group, then clears and saves the flag, so some other code must set it
 * before the track moves. ResetInfo picks the start speed and the speed step from the DodgeGame
 * setting.
 */
using UnityEngine;

public class RaceTrack : MonoBehaviour
{

    [SerializeField]
    private float Speed = 0.3f;
    private float CountTimeAddSpeed = 40;
    private float arrowsAdd = 120;
    [SerializeField]
    private GameObject Arrows_move;
    private bool is_arrowsAdd = false;
    private Transform avoid_t;
    private float addSpeed = 0.1f;
    private float update_game_time = 1;
    // Start is called before the first frame update
    void Start()
    {
        avoid_t = GameObject.Find("Game Framework/Builtin/Entity/Entity Instances/Entity Group - ARAvoiding").transform;
        this.transform.SetParent(avoid_t);
        this.transform.SetAsFirstSibling();
        GameMain.GameEntry.Setting.SetBool("startARGame", false);
        GameMain.GameEntry.Setting.Save();
        ResetInfo();
    }

    // Update is called once per frame
    void Update()
    {
        if (GameMain.GameEntry.Setting.GetBool("startARGame", false))
        {
            // The turn rate is Speed times ten degrees per second, so the default 0.3 gives 3.
            this.transform.Rotate(this.transform.right, Time.deltaTime * Speed * 10);
            Run(Time.deltaTime);
        }
    }

    /// <summary>
    /// Levels 1 to 3 start at 0.4, 0.6 and 0.8 with a step of 0.2; any other value keeps 0.3 and
    /// 0.1.
    /// </summary>
    public void ResetInfo()
    {
        if (GameMain.GameEntry.Setting.GetInt("DodgeGame") == 1)
        {
            Speed = 0.4f;
            addSpeed = 0.2f;
        }
        else if (GameMain.GameEntry.Setting.GetInt("DodgeGame") == 2)
        {
            Speed = 0.6f;
            addSpeed = 0.2f;
        }
        else if (GameMain.GameEntry.Setting.GetInt("DodgeGame") == 3)
        {
            Speed = 0.8f;
            addSpeed = 0.2f;
        }
    }
    private void Run(float f_elapseSeconds)
    {

        CountTimeAddSpeed = CountTimeAddSpeed - f_elapseSeconds;
        if (CountTimeAddSpeed <= 0)
        {
            CountTimeAddSpeed = 40;
            Speed = Speed + addSpeed;
        }
        // Drops arrowsAdd by one about every second; the first Run drops it at once, since
        // update_game_time starts at 1.
        if (update_game_time >= 1)
        {
            arrowsAdd = arrowsAdd - 1;
            update_game_time = 0;
        }
        else
        {
            update_game_time = update_game_time + f_elapseSeconds;

        }
        if (arrowsAdd == 81 || arrowsAdd == 41)
        {
            is_arrowsAdd = false;
        }
        // The flag stops a spawn on every frame while arrowsAdd stays at 83 or 43, and it clears
        // at 81 or 41. From 120, the first spawn comes after 37 steps.
        if (!is_arrowsAdd)
        {
            if (arrowsAdd == 83 || arrowsAdd == 43)
            {
                is_arrowsAdd = true;
                // Parented to the track so it turns with it, and destroyed after 10 seconds.
                GameObject arrowsAddPrefab = Object.Instantiate(Arrows_move);
                arrowsAddPrefab.transform.parent = this.transform;
                Destroy(arrowsAddPrefab, 10f);
            }
        }
    }
}
