/*
 * Tree view whose rows each show the Name of a GuideDocument. GuideDocument holds one of three
 * content sources, and the welcome screen's selection handler chooses among them: a markdown path,
 * a function that builds a view, or an async function that builds one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI
{
    internal class SdkGuideTreeView : TreeView
    {
        /// <summary>
        /// Sets and expands all items, assigns the row factory and binder, then rebuilds. The
        /// callbacks must be in place before Rebuild creates the rows.
        /// </summary>
        public void Initialize(IList<TreeViewItemData<GuideDocument>> rootItems)
        {
            SetRootItems(rootItems);
            ExpandAll();

            makeItem = MakeItem;
            bindItem = BindItem;

            Rebuild();
        }

        VisualElement MakeItem()
        {
            var element = new VisualElement();
            element.style.flexGrow = 1;
            element.style.flexShrink = 0;
            element.style.justifyContent = Justify.Center;

            var label = new Label();
            element.Add(label);

            return element;
        }

        /// <summary>
        /// Finds the Label that MakeItem placed in the row and shows the entry's Name in it.
        /// </summary>
        void BindItem(VisualElement element, int index)
        {
            GuideDocument data = GetItemDataForIndex<GuideDocument>(index);
            var label = element.Q<Label>();
            label.text = data.Name;
        }

        /// <summary>
        /// Each constructor sets exactly one content source and leaves the others null or empty.
        /// The welcome screen checks DocumentPath first, then ShowDetail, then ShowDetailAsync.
        /// </summary>
        public struct GuideDocument
        {
            public string Name { get; }
            public Func<VisualElement> ShowDetail { get; }
            public Func<Task<VisualElement>> ShowDetailAsync { get; }
            public string DocumentPath { get; set; }

            public GuideDocument(string name, Func<VisualElement> showDetail)
            {
                Name = name;
                ShowDetail = showDetail;
                ShowDetailAsync = null;
                DocumentPath = string.Empty;
            }
            public GuideDocument(string name, Func<Task<VisualElement>> showDetailAsync)
            {
                Name = name;
                ShowDetail = null;
                ShowDetailAsync = showDetailAsync;
                DocumentPath = string.Empty;
            }
            /// <summary>
            /// With the default empty path, an entry has no content source, and selecting it leaves
            /// the right-hand side unchanged.
            /// </summary>
            public GuideDocument(string name, string path = "")
            {
                Name = name;
                ShowDetail = null;
                ShowDetailAsync = null;
                DocumentPath = path;
            }
        }
    }
}
