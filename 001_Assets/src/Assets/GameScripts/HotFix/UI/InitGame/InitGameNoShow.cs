/*
 * Shows the localized string for key "22111" in a UI text when the component starts.
 */
using GameMain;
using UnityEngine;
using UnityEngine.UI;

namespace com.zalbevia.f09.ar
{
    public class InitGameNoShow : MonoBehaviour
    {
        [SerializeField] private Text no_show_txt;

        private void Start()
        {
            no_show_txt.text = GameEntry.Localization.GetString("22111");
        }

        private void Update()
        {
        }
    }
}
