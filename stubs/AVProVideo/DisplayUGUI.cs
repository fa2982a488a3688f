// Stand-in for RenderHeads AVPro Video's uGUI display (RenderHeads.Media.AVProVideo.DisplayUGUI): a UI graphic
// that would show a MediaPlayer's frames; it holds its colour and scale mode and draws nothing.
using UnityEngine;
using UnityEngine.UI;

namespace RenderHeads.Media.AVProVideo
{
    public class DisplayUGUI : MaskableGraphic
    {
        public ScaleMode ScaleMode { get; set; } = ScaleMode.ScaleToFit;
    }
}
