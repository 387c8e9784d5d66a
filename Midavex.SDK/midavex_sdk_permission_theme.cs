/*
 * Describes the look of a permission dialog as a string-keyed dictionary, with typed properties
 * reading and writing entries through the KGObject indexer and GetValueOrDefault. The theme colour
 * is stored as a lowercase string and converted to and from the KGThemeColor enum by two private
 * switch helpers, so an unknown value maps to CUSTOM in both directions. The colour properties
 * return 0x7FFFFFFF when their key is absent. Both constructors seed the theme colour and the two
 * texture entries.
 */
using Midavex.Base;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Midavex.SDK
{
    [Serializable]
	 public sealed class
	KGPermissionTheme : Base.KGObject<string, object>
	{
		private static readonly string keyThemeColor = "themeColor";
		public static readonly string keyBackgroundResource = "backgroundResource";
		public static readonly string keyIconResource = "iconResource";
		public static readonly string keyBackgroundResourcePath = "backgroundResourceId";
		public static readonly string keyIconResourcePath = "iconResourceId";
		private static readonly string keyBackgroundColor = "backgroundColor";
		private static readonly string keyTitleTextColor = "titleTextColor";
		private static readonly string keyContentTextColor = "contentTextColor";
		private static readonly string keyConfirmTextColor = "confirmTextColor";
		

		public KGThemeColor
		themeColor
		{
			// Reads the stored string and maps it back; e.g. "gray" gives GRAY, while a missing
			// key falls back to "custom" and so to CUSTOM.
			get { return this.ColorFromString(this.GetValueOrDefault(keyThemeColor, "custom")); }
			set { this[keyThemeColor] = this.StringFromThemeColor(value); }
		}

		public Texture2D
		backgroundResource
		{
			get { return this.GetValueOrDefault(keyBackgroundResource, (Texture2D)null); }
			set { this[keyBackgroundResource] = value; }
		}

		public Texture2D
		iconResource
		{
			get { return this.GetValueOrDefault(keyIconResource, (Texture2D)null); }
			set { this[keyIconResource] = value; }
		}

		public UInt32
		backgroundColor
		{
			// No constructor sets the colour keys, so they read as 0x7FFFFFFF until assigned.
			get { return this.GetValueOrDefault(keyBackgroundColor, (UInt32)0x7FFFFFFF); }
			set { this[keyBackgroundColor] = value; }
		}

		public UInt32
		titleTextColor
		{
			get { return this.GetValueOrDefault(keyTitleTextColor, (UInt32)0x7FFFFFFF); }
			set { this[keyTitleTextColor] = value; }
		}

		public UInt32
		contentTextColor
		{
			get { return this.GetValueOrDefault(keyContentTextColor, (UInt32)0x7FFFFFFF); }
			set { this[keyContentTextColor] = value; }
		}

		private string
		StringFromThemeColor(KGThemeColor color)
		{
			switch (color)
			{
				case KGThemeColor.WHITE:
					return "white";
				case KGThemeColor.BLACK:
					return "black";
				case KGThemeColor.GRAY:
					return "gray";
				case KGThemeColor.CUSTOM:
					return "custom";
			}
			// Reached only for enum values outside the four cases, such as a cast integer.
			return "custom";
		}

        private KGThemeColor
        ColorFromString(string color)
        {
            switch (color)
            {
                case "white":
                    return KGThemeColor.WHITE;
                case "black":
                    return KGThemeColor.BLACK;
                case "gray":
                    return KGThemeColor.GRAY;
                case "custom":
                    return KGThemeColor.CUSTOM;
            }
            // Any other string, including other casings such as "White", is treated as CUSTOM.
            return KGThemeColor.CUSTOM;
        }

		public Int32
		confirmTextColor
		{
			get { return this.GetValueOrDefault(keyConfirmTextColor, (Int32)0x7FFFFFFF); }
			set { this[keyConfirmTextColor] = value; }
		}

		override public string
		ToString()
		{
			return string.Format("<KGPermissionTheme(themeColor:{0}, backgroundResourceId:{1}, iconResourceId:{2}, backgroundColor:{3}, titleTextColor:{4}, contentTextColor:{5}, confirmTextColor:{6})>", themeColor, backgroundResource, iconResource, backgroundColor, titleTextColor, contentTextColor, confirmTextColor);
		}

		public
		KGPermissionTheme()
		{
			this[keyThemeColor] = this.StringFromThemeColor(KGThemeColor.CUSTOM);
			// The texture keys are stored explicitly as null, so they exist in the dictionary even
			// when unset.
			this[keyBackgroundResource] = null;
			this[keyIconResource] = null;
		}

		public
		KGPermissionTheme(KGThemeColor color)
		{
			this[keyThemeColor] = this.StringFromThemeColor(color);
			this[keyBackgroundResource] = null;
			this[keyIconResource] = null;
		}
	} // KGPermissionTheme
} // Midavex.SDK
