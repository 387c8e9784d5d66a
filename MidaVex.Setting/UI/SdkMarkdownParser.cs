/*
 * Turns guide text into a MarkdownDocument, one line at a time, with a small state machine whose
 * only state is the paragraph currently open. A fence, a blank line, a heading or a list item each
 * closes that paragraph, and any other line either starts a new one or continues it after a line
 * break. Inline text is split by a single regex into plain text, images, links, buttons, bold and
 * italic runs. The owner window is reached through reflection, for the "{{Name}}" text and for
 * button targets. SdkMarkdownRenderer consumes the resulting element classes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEditor;

namespace MidaVex.Setting.UI
{
    /// <summary>A parsed guide document: its block elements in order.</summary>
    internal class MarkdownDocument
    {
        public List<MarkdownElement> Elements { get; } = new List<MarkdownElement>();
    }

    internal abstract class MarkdownElement { }

    /// <summary>"# Text": Text keeps the raw heading text (a "[title](path)" link included).</summary>
    internal class Heading : MarkdownElement
    {
        /// <summary>
        /// Number of leading '#' characters, e.g. 2 for "## Setup".
        /// </summary>
        public int Level { get; set; }
        public string Text { get; set; }
    }

    internal class TextBlock : MarkdownElement
    {
        public List<InlineElement> Children { get; } = new List<InlineElement>();
    }

    internal class ListItem : MarkdownElement
    {
        public TextBlock Content { get; set; }
    }

    internal class CodeBlock : MarkdownElement
    {
        public string Code { get; set; }
    }

    /// <summary>A blank line between blocks.</summary>
    internal class Padding : MarkdownElement { }

    internal abstract class InlineElement
    {
        public string Text { get; set; }
    }

    internal class PlainText : InlineElement { }
    internal class Bold : InlineElement { }
    internal class Italic : InlineElement { }
    /// <summary>
    /// Carries "\n" and marks where two source lines of one paragraph were joined.
    /// </summary>
    internal class LineBreak : InlineElement { }

    internal class LinkElement : InlineElement
    {
        public string Url { get; set; }
    }

    internal class ImageElement : InlineElement
    {
        public string Url { get; set; }
    }

    internal class ButtonElement : InlineElement
    {
        /// <summary>
        /// Calls the owner's method that was resolved when the text was parsed.
        /// </summary>
        public Action ButtonAction { get; set; }
    }

    /// <summary>
    /// Reads the guide documents: headings, paragraphs, list items, fenced code and blank lines; inside text, images,
    /// links, bold and italic. The owner window's members serve the guide: "[Title](button:Method)" is a button calling
    /// the owner's method of that name, and "{{Property}}" is replaced by the owner's text property of that name.
    /// </summary>
    internal class SdkMarkdownParser
    {
        /// <summary>
        /// Alternatives are tried in this order at each position: the image form comes first so
        /// "![a](b)" is not read as a link, and bold comes before italic so "**x**" is not taken as
        /// italic.
        /// </summary>
        private static readonly Regex s_Inline = new Regex(@"!\[(?<alt>[^\]]*)\]\((?<img>[^)]*)\)|\[(?<text>[^\]]*)\]\((?<url>[^)]*)\)|\*\*(?<bold>.+?)\*\*|\*(?<italic>[^*]+)\*");
        /// <summary>
        /// A list item is a line starting with "-", "*", "+" or "N." followed by whitespace;
        /// "**bold**" at the start of a line does not match, because a star is not whitespace.
        /// </summary>
        private static readonly Regex s_ListItem = new Regex(@"^\s*(?:[-*+]|\d+\.)\s+(?<text>.*)$");
        private static readonly Regex s_OwnerText = new Regex(@"\{\{(?<name>\w+)\}\}");
        private const string ButtonScheme = "button:";
        /// <summary>
        /// Lets the guide reach the owner's private instance members as well as its public ones.
        /// </summary>
        private const BindingFlags OwnerMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// May be null; the placeholders and buttons then stay unresolved.
        /// </summary>
        private readonly EditorWindow owner;

        public SdkMarkdownParser(EditorWindow owner)
        {
            this.owner = owner;
        }

        public MarkdownDocument Parse(string markdown)
        {
            var doc = new MarkdownDocument();
            // CRLF is normalized first, so a stray "\r" does not end up in the text or break the
            // fence test.
            var lines = (markdown ?? string.Empty).Replace("\r\n", "\n").Split('\n');
            TextBlock paragraph = null;
            for (var i = 0; i < lines.Length; i++)
            {
                // A placeholder is replaced only when the owner has a property of that name whose
                // value is a string; otherwise the "{{Name}}" text stays as written.
                var line = s_OwnerText.Replace(lines[i], m => owner?.GetType().GetProperty(m.Groups["name"].Value, OwnerMembers)?.GetValue(owner) as string ?? m.Value);
                // The inner loop reads the raw lines up to the closing fence, so code lines keep
                // their indentation and get no placeholder replacement. The outer i++ then steps
                // past the closing fence, and a fence left unclosed takes the rest of the text.
                if (line.TrimStart().StartsWith("```"))
                {
                    var code = new List<string>();
                    for (i++; i < lines.Length && !lines[i].TrimStart().StartsWith("```"); i++)
                        code.Add(lines[i]);
                    doc.Elements.Add(new CodeBlock { Code = string.Join("\n", code) });
                    paragraph = null;
                }
                else if (string.IsNullOrWhiteSpace(line))
                {
                    // Consecutive blank lines give a single Padding, and no Padding is placed
                    // before the first element.
                    if (doc.Elements.Count > 0 && !(doc.Elements[doc.Elements.Count - 1] is Padding))
                        doc.Elements.Add(new Padding());
                    paragraph = null;
                }
                else if (line.StartsWith("#"))
                {
                    // Counts leading '#' characters; "## Setup" gives level 2 and text "Setup". A
                    // line such as "#tag" is a heading as well.
                    var level = line.Length - line.TrimStart('#').Length;
                    doc.Elements.Add(new Heading { Level = level, Text = line.Substring(level).Trim() });
                    paragraph = null;
                }
                else if (s_ListItem.Match(line) is Match item && item.Success)
                {
                    doc.Elements.Add(new ListItem { Content = ParseInline(new TextBlock(), item.Groups["text"].Value) });
                    paragraph = null;
                }
                else if (paragraph == null)
                {
                    // The first plain line after any other block opens a new paragraph.
                    paragraph = ParseInline(new TextBlock(), line.Trim());
                    doc.Elements.Add(paragraph);
                }
                else
                {
                    // A following plain line continues the open paragraph after a LineBreak.
                    paragraph.Children.Add(new LineBreak { Text = "\n" });
                    ParseInline(paragraph, line.Trim());
                }
            }
            return doc;
        }

        private TextBlock ParseInline(TextBlock block, string text)
        {
            var at = 0;
            // "at" marks the end of the last consumed match; the text between matches becomes
            // PlainText.
            foreach (Match m in s_Inline.Matches(text))
            {
                if (m.Index > at)
                    block.Children.Add(new PlainText { Text = text.Substring(at, m.Index - at) });
                // An image match is tested first because its alt group shares the string with the
                // link form.
                if (m.Groups["img"].Success)
                    block.Children.Add(new ImageElement { Text = m.Groups["alt"].Value, Url = m.Groups["img"].Value });
                else if (m.Groups["url"].Value.StartsWith(ButtonScheme) && OwnerAction(m.Groups["url"].Value.Substring(ButtonScheme.Length)) is Action action)
                    block.Children.Add(new ButtonElement { Text = m.Groups["text"].Value, ButtonAction = action });
                else if (m.Groups["url"].Success)
                    block.Children.Add(new LinkElement { Text = m.Groups["text"].Value, Url = m.Groups["url"].Value });
                else if (m.Groups["bold"].Success)
                    block.Children.Add(new Bold { Text = m.Groups["bold"].Value });
                else
                    block.Children.Add(new Italic { Text = m.Groups["italic"].Value });
                at = m.Index + m.Length;
            }
            // Text after the last match, or the whole string when nothing matched.
            if (at < text.Length)
                block.Children.Add(new PlainText { Text = text.Substring(at) });
            return block;
        }

        // The owner's method of that name without parameters (an async one is started and left to run), or null.
        private Action OwnerAction(string name)
        {
            // Only a method with no parameters matches, so an overload that takes arguments is
            // never chosen.
            var method = owner?.GetType().GetMethod(name.Trim(), OwnerMembers, null, Type.EmptyTypes, null);
            if (method == null) return null;
            return () => method.Invoke(owner, null);
        }
    }
}
