/*
 * Converts editor values between Markdown and HTML: ReverseMarkdown turns HTML into Markdown, and
 * Markdig turns Markdown into HTML.
 */
namespace SELVILOR.MuiBlazor.Markdown
{
	public enum MarkdownOutputFormat
	{
		Markdown,
		Html
	}

	public static class HtmlToMarkdownConverter
	{
		public static string Convert(string html) => new ReverseMarkdown.Converter().Convert(html);
	}

	public static class MarkdownToHtmlConverter
	{
		public static string ToHtml(string markdown) => Markdig.Markdown.ToHtml(markdown);
	}
}
