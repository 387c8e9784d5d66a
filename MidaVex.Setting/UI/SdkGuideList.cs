/*
 * Puts a caller-supplied element inside a container for numbered lists and marks the supplied
 * element itself as a paragraph.
 */
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI
{
    internal class SdkGuideList : VisualElement
    {
        static readonly string s_GuideTextParagraphClassName = "guide-text__paragraph";
        static readonly string s_GuideTextNumbericClassName = "guide-text__numberic";
        public SdkGuideList(VisualElement visualElement)
        {
            var label = new VisualElement();
            // The class goes on the caller's element, so the element is changed as well as
            // wrapped.
            visualElement.AddToClassList(s_GuideTextParagraphClassName);

            label.Add(visualElement);

            label.AddToClassList(s_GuideTextNumbericClassName);

            Add(label);
        }
    }
}
