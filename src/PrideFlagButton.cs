/*
 * Image button for one flag that shows the flag's name at its bottom centre and draws the image at
 * half opacity while Active is false.
 */
using Menu.Remix.MixedUI;
using UnityEngine;

namespace PrideRainbows
{
    public class PrideFlagButton : OpSimpleImageButton
    {
        public bool Active = true;
        public string FlagName;

        public PrideFlagButton(Vector2 pos, Vector2 size, string flagName, string fAtlasElement) : base(pos, size, fAtlasElement)
        {
            _label = UIelement.FLabelCreate(flagName, false);
            _text = flagName;
            myContainer.AddChild(_label);
            _label.alignment = FLabelAlignment.Center;
            _label.x = size.x / 2f;
            _label.y = 10f;
            FlagName = flagName;
        }

        public override void GrafUpdate(float timeStacker)
        {
            // Alpha is set before the base update and the colour is reset to white after it, so
            // the base's tint never colours the flag image.
            sprite.alpha = Active ? 1f : 0.5f;

            base.GrafUpdate(timeStacker);
            if (!_IsImageButton) // label only updates color on it's own
            {
                _label.color = bumpBehav.GetColor(colorEdge);
            }
            sprite.color = Color.white;
        }
    }
}
