/*
 * A stepper that shows an integer between two bounds, with plus and minus buttons. Init sets the
 * name, bounds, default and an optional formatter. The buttons change the value by one and refresh
 * the label through that formatter or plain ToString, and ReInit returns to the default.
 */
using UnityEngine.UI;
using UnityEngine;
namespace UnityEngine.UI
{
    public class AddOrSubItem : Selectable
    {
        int value = 1;
        [SerializeField]
        Button AddButton;
        [SerializeField]
        Button SubButton;
        [SerializeField]
        Text Name;
        [SerializeField]
        Text Label;
        [SerializeField]
        ParseValue onValueChanged;
        bool m_isAlterable;
        int defaltvalue;
        int minValue;
        int maxValue;
        public bool isAlterable
        {
            get
            {
                return m_isAlterable;
            }
            // Inside this setter, value is the bool argument, not the int field. It only toggles
            // button interactivity, whereas Init's isHomeOwner hides the buttons.
            set
            {
                AddButton.interactable = value;
                SubButton.interactable = value;
                m_isAlterable = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            SubButton.onClick.AddListener(() =>
            {
                // The bounds are checked by equality only, so the default passed to Init must lie
                // between minValue and maxValue, or the value can step past them.
                if (value == minValue)
                {
                    return;
                }
                value--;
                Label.text = onValueChanged == null ? value.ToString() : onValueChanged(value);
            });


            AddButton.onClick.AddListener(() =>
            {
                if (value == maxValue)
                {
                    return;
                }
                value++;
                Label.text = onValueChanged == null ? value.ToString() : onValueChanged(value);
            });
        }
        /// <summary>
        /// For example, min 1, max 3 and default 3 show "3"; Add then does nothing and Sub shows
        /// "2".
        /// </summary>
        public void Init(string name, ParseValue onValueChanged, int minValue, int maxValue, int defaltvalue = 1, bool isHomeOwner = true)
        {
            Name.text = name;
            this.defaltvalue = this.value = defaltvalue;
            this.minValue = minValue;
            this.maxValue = maxValue;

            this.onValueChanged = onValueChanged;
            Label.text = onValueChanged == null ? this.value.ToString() : onValueChanged(this.value);
            this.gameObject.SetActive(true);

            this.AddButton.gameObject.SetActive(isHomeOwner);
            this.SubButton.gameObject.SetActive(isHomeOwner);
        }
        public void ReInit()
        {

            this.value = defaltvalue;
            Label.text = onValueChanged == null ? this.value.ToString() : onValueChanged(this.value);
        }
        public delegate string ParseValue(int value);
    }
}
