// Stand-in for the outside component library SELVILOR.MuiBlazor: only the members the Markdown editor calls.
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;

namespace SELVILOR.MuiBlazor
{
	public enum Variant
	{
		Text,
		Filled,
		Outlined
	}

	public class LayoutProperties
	{
		public Variant DefaultVariant { get; set; } = Variant.Outlined;
	}

	public class MuiTheme
	{
		public LayoutProperties LayoutProperties { get; } = new LayoutProperties();
	}

	public abstract class MuiComponentsBase : ComponentBase
	{
		[Parameter] public string Class { get; set; }

		protected MuiTheme Theme { get; } = new MuiTheme();
	}

	public class ClassBuilder
	{
		private readonly List<string> _classes = new List<string>();

		public static ClassBuilder Create(string name) => new ClassBuilder().AddClass(name);

		public ClassBuilder AddClass(string name, bool when = true)
		{
			if (when)
			{
				_classes.Add(name);
			}

			return this;
		}

		public string Build() => string.Join(" ", _classes);
	}

	public static class MaterialSymbols
	{
		public const string FormatBold = "format_bold";
		public const string FormatItalic = "format_italic";
		public const string Code = "code";
		public const string FormatH1 = "format_h1";
		public const string FormatH2 = "format_h2";
		public const string FormatListBulleted = "format_list_bulleted";
		public const string FormatQuote = "format_quote";
		public const string Link = "link";
		public const string CodeBlocks = "code_blocks";
		public const string Markdown = "markdown";
	}
}
