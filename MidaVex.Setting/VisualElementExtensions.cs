/*
 * Adds child to root and returns root, so several AddChild calls chain.
 */
using UnityEngine.UIElements;

namespace MidaVex.Setting
{
	internal static class VisualElementExtensions
	{
		public static VisualElement AddChild(this VisualElement root, VisualElement child)
		{
			root.Add(child);
			return root;
		}
	}
}
