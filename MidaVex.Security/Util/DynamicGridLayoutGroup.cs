/*
 * Grid layout that resizes its cells on each layout pass so that ColumnCount by RowCount cells
 * fill the rect exactly, forcing a fixed column count.
 */
namespace MidaVex.Security.Util {
    using UnityEngine;
    using UnityEngine.UI;

    internal sealed class DynamicGridLayoutGroup : GridLayoutGroup
    {
        public int ColumnCount = 3;
        public int RowCount = 4;

        public override void SetLayoutHorizontal()
        {
            UpdateCellSize();
            base.SetLayoutHorizontal();
        }

        public override void SetLayoutVertical()
        {
            UpdateCellSize();
            base.SetLayoutVertical();
        }

        private void UpdateCellSize()
        {
            // Example: a width of 330 with padding 10 on each side, spacing 5 and 3 columns gives
            // (330 - 20 - 10) / 3 = 100.
            float width = (rectTransform.rect.size.x - padding.horizontal - spacing.x * (ColumnCount - 1)) / ColumnCount;
            float height = (rectTransform.rect.size.y - padding.vertical - spacing.y * (RowCount - 1)) / RowCount;

            constraint = Constraint.FixedColumnCount;
            constraintCount = ColumnCount;
            cellSize = new Vector2(width, height);
        }
    }
}
