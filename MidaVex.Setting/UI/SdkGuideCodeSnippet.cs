/*
 * Wraps a code string in nested block, container and label elements carrying the guide-text code
 * classes, and makes the label text selectable so readers can highlight and copy the snippet.
 */
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI
{
    internal class SdkGuideCodeSnippet : VisualElement
    {
        static readonly string s_GuideTextCodeBlockClassName = "guide-text__code-block";
        static readonly string s_GuideTextCodeContainerClassName = "guide-text__code-container";
        static readonly string s_GuideTextCodeLabelClassName = "guide-text__code-label";

        public SdkGuideCodeSnippet(string codeSnippet)
        {
            var codeBlock = new VisualElement();
            codeBlock.AddToClassList(s_GuideTextCodeBlockClassName);

            var codeContainer = new VisualElement();
            codeContainer.AddToClassList(s_GuideTextCodeContainerClassName);

            var codeLabel = new Label(codeSnippet);
            // Without this, a Label's text cannot be highlighted for copying.
            codeLabel.selection.isSelectable = true;
            codeLabel.AddToClassList(s_GuideTextCodeLabelClassName);
            
            codeContainer.Add(codeLabel);
            codeBlock.Add(codeContainer);

            Add(codeBlock);
        }
    }
}
