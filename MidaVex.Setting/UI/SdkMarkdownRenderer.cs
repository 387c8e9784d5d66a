/*
 * Turns a parsed MarkdownDocument into two views. CreateGuideTree builds a TreeView hierarchy from
 * the headings alone, using a stack keyed by heading level. ShowDocumentAsync builds a scrollable
 * panel with one UI element per block, in document order. Paragraph inline runs are merged into
 * one rich-text string, which images and buttons split into separate elements. Images are awaited
 * from the download manager while the panel is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MidaVex.Core;
using UnityEngine;
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI
{
    internal class SdkMarkdownRenderer
    {
        private static readonly string s_GuideTextHead1ClassName = "guide-text__head1";
        private static readonly string s_GuideTextHead2ClassName = "guide-text__head2";
        private static readonly string s_GuidePaddingClassName = "guide-padding";


        /// <summary>
        /// Pushes headings while their levels stay the same or deepen. A shallower heading first
        /// folds the deeper stack entries into their parents. For example, levels 1,2,2,1 (a,b,c,d)
        /// give roots a and d, with b and c as children of a.
        /// </summary>
        public List<TreeViewItemData<SdkGuideTreeView.GuideDocument>> CreateGuideTree(MarkdownDocument doc)
        {
            // Ids run from 1 in heading order, so each tree item gets a distinct id.
            int treeViewId = 1;
            var stack = new Stack<(TreeViewItemData<SdkGuideTreeView.GuideDocument> item, int level)>();
            foreach (var element in doc.Elements)
            {
                if (element is Heading heading)
                {
                    int nodeLevel = heading.Level;
                    var currentItem = CreateTreeViewItem(treeViewId++, heading);
                    if (stack.Count <= 0 || stack.Peek().level <= nodeLevel)
                    {
                        stack.Push((currentItem, nodeLevel));
                    }
                    else
                    {
                        OrganizeChildNodes(stack, nodeLevel);
                        stack.Push((currentItem, nodeLevel));
                    }
                }
            }

            // Folds whatever is still nested below level 1 once the last heading has been read.
            OrganizeChildNodes(stack, 1);

            var rootTreeViewItems = CollectTreeViewItems(stack);
            return rootTreeViewItems;
        }
        private TreeViewItemData<SdkGuideTreeView.GuideDocument> CreateTreeViewItem(int id, Heading heading)
        {
            //[title](page_url)
            string pattern = @"\[(.*?)\]\((.*?)\)";  // markdown
            // A heading written as "[Title](page)" yields that title and page; any other heading
            // keeps its whole text and gets an empty page.
            Match match = Regex.Match(heading.Text, pattern);

            SdkGuideTreeView.GuideDocument data;
            if (match.Success)
            {
                string title = match.Groups[1].Value;
                string url = match.Groups[2].Value;
                data = new SdkGuideTreeView.GuideDocument(title, url);
            }
            else
            {
                data = new SdkGuideTreeView.GuideDocument(heading.Text, "");
            }
            var treeViewItem = new TreeViewItemData<SdkGuideTreeView.GuideDocument>(id, data);

            return treeViewItem;
        }

        /// <summary>
        /// Pops every entry deeper than currentLevel. When the entry now on top is shallower than
        /// the popped child, it becomes that child's parent: a new item is built from its existing
        /// children plus the buffer, and pushed back in its place.
        /// </summary>
        private void OrganizeChildNodes(Stack<(TreeViewItemData<SdkGuideTreeView.GuideDocument> item, int level)> stack, int currentLevel)
        {
            var childrenBuffer = new List<TreeViewItemData<SdkGuideTreeView.GuideDocument>>();
            while (stack.Count > 0 && stack.Peek().level > currentLevel)
            {
                var (childNode, childLevel) = stack.Pop();
                childrenBuffer.Add(childNode);
                if (stack.Count > 0 && stack.Peek().level < childLevel)
                {
                    // 버퍼에 저장된 하위 노드들을 역순으로 정렬하여 부모 노드에 추가
                    var (parentNode, parentLevel) = stack.Pop();
                    childrenBuffer.Reverse();
                    // A new item is built because the tree data is rebuilt with the merged child
                    // list; the parent's earlier children come first.
                    var newParentNode = new TreeViewItemData<SdkGuideTreeView.GuideDocument>(parentNode.id, parentNode.data, parentNode.children.Concat(childrenBuffer).ToList());
                    stack.Push((newParentNode, parentLevel));
                    childrenBuffer.Clear(); // 버퍼 비우기
                }
            }
            // Children left without a shallower parent, such as a leading level-2 heading, are
            // pushed back at currentLevel in their original order and so become roots.
            for (int i = childrenBuffer.Count - 1; i >= 0; i--)
                stack.Push((childrenBuffer[i], currentLevel));
        }
        /// <summary>
        /// The stack yields its last root first, so the list is built reversed and then turned.
        /// </summary>
        private List<TreeViewItemData<SdkGuideTreeView.GuideDocument>> CollectTreeViewItems(Stack<(TreeViewItemData<SdkGuideTreeView.GuideDocument> item, int level)> stack)
        {
            var rootTreeViewItems = new List<TreeViewItemData<SdkGuideTreeView.GuideDocument>>();
            while (stack.Count > 0)
            {
                var (rootNode, rootLevel) = stack.Pop();
                rootTreeViewItems.Add(rootNode);
            }
            rootTreeViewItems.Reverse(); // 최종 리스트를 순서대로 정렬

            return rootTreeViewItems;
        }
    

        /// <summary>
        /// The horizontal scroller is hidden, so content never gets a horizontal scrollbar. Blocks
        /// are awaited one by one, which keeps the panel in document order at the cost of loading
        /// images one after another.
        /// </summary>
        public async Task<VisualElement> ShowDocumentAsync(MarkdownDocument doc)
        {
            ScrollView panelContainer = new ScrollView() { horizontalScrollerVisibility = ScrollerVisibility.Hidden };
            VisualElement innerContainer = new VisualElement();
            panelContainer.Add(innerContainer);

            foreach (var element in doc.Elements)
            {
                if (element is TextBlock textBlock)
                {
                    innerContainer.Add(await CreateParagraphAsync(textBlock));
                }
                else if (element is Heading heading)
                {
                    innerContainer.Add(CreateHeadingLabel(heading));
                }
                else if (element is ListItem listItem)
                {
                    innerContainer.Add(await CraeteListAsync(listItem));
                }
                else if(element is CodeBlock codeBlock)
                {
                    innerContainer.Add(CreateCodeSnippet(codeBlock));
                }
                else if (element is Padding)
                {
                    innerContainer.Add(CreatePadding());
                }
            }

            return panelContainer;
        }

        /// <summary>
        /// Bold, italic, links, plain text and line breaks are built up into one rich-text string.
        /// An image or a button first emits the pending text as a paragraph, then adds itself and
        /// restarts the string.
        /// </summary>
        private async Task<VisualElement> CreateParagraphAsync(TextBlock textBlock)
        {
            VisualElement paragraph = new VisualElement();
            string plainText = string.Empty;
            foreach (var child in textBlock.Children)
            {
                if (child is Bold)
                {
                    plainText += $"<b>{child.Text}</b>";

                }
                else if (child is Italic)
                {
                    plainText += $"<i>{child.Text}</i>";
                }
                else if (child is LinkElement)
                {
                    // The link text and URL are placed into the rich-text tag as written.
                    plainText += $"<a href=\"{(child as LinkElement).Url}\">{child.Text}</a>";
                }
                else if (child is ImageElement)
                {
                    if (!string.IsNullOrEmpty(plainText))
                        paragraph.Add(new SdkGuideParagraph(plainText));

                    // ".png" is appended to the URL from the document, so "guide/step1" is fetched
                    // as "guide/step1.png".
                    paragraph.Add(new SdkGuideImage(await S3DownloadManager.Instance.DownloadTexture2D((child as ImageElement).Url + ".png")));
                    plainText = string.Empty;
                }
                else if (child is ButtonElement)
                {
                    if (!string.IsNullOrEmpty(plainText))
                        paragraph.Add(new SdkGuideParagraph(plainText));

                    var button = new Button();
                    button.text = child.Text;
                    // Each foreach iteration has its own child variable, so every button calls its
                    // own action.
                    button.clicked += () => (child as ButtonElement).ButtonAction.Invoke();
                    paragraph.Add(button);
                    plainText = string.Empty;
                }
                else if (child is PlainText)
                {
                    plainText += child.Text;
                }
                else if (child is LineBreak)
                {
                    plainText += "\n";
                }
            }

            // Emits the text that follows the last image or button.
            if (!string.IsNullOrEmpty(plainText))
                paragraph.Add(new SdkGuideParagraph(plainText));

            return paragraph;
        }

        private Label CreateHeadingLabel(Heading heading)
        {
            var label = new Label(heading.Text);
            // Only level 1 gets the first heading style; every deeper level shares the second.
            if (heading.Level == 1)
                label.AddToClassList(s_GuideTextHead1ClassName);
            else
                label.AddToClassList(s_GuideTextHead2ClassName);
            return label;
        }

        private VisualElement CreatePadding()
        {
            var padding = new VisualElement();
            padding.AddToClassList(s_GuidePaddingClassName);

            return padding;
        }

        private SdkGuideCodeSnippet CreateCodeSnippet(CodeBlock codeBlock)
        {
            return new SdkGuideCodeSnippet(codeBlock.Code);
        }

        private async Task<SdkGuideList> CraeteListAsync(ListItem listItem)
        {
            // A list item's content is rendered as a paragraph and then wrapped in the list
            // element.
            return new SdkGuideList(await CreateParagraphAsync(listItem.Content));
        }
    }
}
