/*
 * Label that always carries the guide paragraph class, whether or not it is created with text.
 */
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI
{
    internal class SdkGuideParagraph : Label
    {
        static readonly string s_GuideTextParagraphClassName = "guide-text__paragraph";

        public SdkGuideParagraph()
        {
            AddToClassList(s_GuideTextParagraphClassName);
        }

        public SdkGuideParagraph(string text) : base(text)
        {
            AddToClassList(s_GuideTextParagraphClassName);
        }
    }
}
