/*
 * Shows a guide image as an element sized to the texture's pixel width and height, using the
 * texture as its background.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI
{
    internal class SdkGuideImage : VisualElement
    {
        static readonly string s_GuideImageOutlineClassName = "guide-image__outline";
        public SdkGuideImage(Texture2D texure)
        {
            var image = new VisualElement();
            // A null texture yields an empty element with no size, background or outline class.
            if (texure != null)
            {
                image.style.width = texure.width;
                image.style.height = texure.height;
                image.style.backgroundImage = texure;
                image.AddToClassList(s_GuideImageOutlineClassName);
            }

            Add(image);
        }    
    }
}
