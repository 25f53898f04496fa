/*
 * Unit-tests MarkdownEditor with bUnit, without a browser. Loose JS interop mode lets calls that
 * weren't set up return defaults instead of failing. The editor's JS module is still recorded, so
 * tests can check its setHtml and apply calls.
 */
using Bunit;
using SELVILOR.MuiBlazor.Markdown;
using Xunit;

public class MarkdownEditorTests : BunitContext
{
	private readonly BunitJSModuleInterop _module;

	public MarkdownEditorTests()
	{
		JSInterop.Mode = JSRuntimeMode.Loose;
		_module = JSInterop.SetupModule("./_content/SELVILOR.MuiBlazor.Markdown/markdown.js");
	}

	[Theory]
	[InlineData(MarkdownOutputFormat.Markdown, "**b**", "<p><strong>b</strong></p>\n")]
	[InlineData(MarkdownOutputFormat.Html, "<b>b</b>", "<b>b</b>")]
	public void ValueSetLaterReachesComposer(MarkdownOutputFormat format, string value, string html)
	{
		var cut = Render<MarkdownEditor>(p => p.Add(e => e.OutputFormat, format).Add(e => e.Value, "a"));
		cut.Render(p => p.Add(e => e.Value, value));

		// Argument 1 of setHtml is the HTML given to the composer. A Markdown value passes through
		// Markdig, so "**b**" becomes "<p><strong>b</strong></p>\n", while an Html value is sent
		// unchanged.
		Assert.Equal(html, _module.VerifyInvoke("setHtml").Arguments[1]);
	}

	[Fact]
	public void SourceViewEditsHtmlValueAsMarkdown()
	{
		var values = new List<string>();
		var cut = Render<MarkdownEditor>(p => p.Add(e => e.OutputFormat, MarkdownOutputFormat.Html)
			.Add(e => e.Value, "<p><em>hi</em></p>").Add(e => e.ValueChanged, values.Add));
		cut.Find("[aria-label='Source view']").Click();

		// An HTML value is shown in source view as Markdown: "<p><em>hi</em></p>" becomes "*hi*".
		// Each edit is converted back to HTML before ValueChanged fires, and an empty edit gives
		// "".
		Assert.Equal("*hi*", cut.Find("textarea").GetAttribute("value"));
		cut.Find("textarea").Input("**b**");
		cut.Find("textarea").Input("");
		Assert.Equal(new[] { "<p><strong>b</strong></p>\n", "" }, values);
		// With ShowSourceToggle false, no source view button is rendered.
		Assert.Empty(Render<MarkdownEditor>(p => p.Add(e => e.ShowSourceToggle, false)).FindAll("[aria-label='Source view']"));
	}

	[Theory]
	[InlineData(true, false)]
	[InlineData(false, true)]
	public async Task LockedEditorNeitherFormatsNorSubmits(bool disabled, bool readOnly)
	{
		var submits = 0;
		var cut = Render<MarkdownEditor>(p => p.Add(e => e.Disabled, disabled).Add(e => e.ReadOnly, readOnly)
			.Add(e => e.SubmitOnEnter, true).Add(e => e.OnSubmit, () => submits++));
		cut.Find("[aria-label='Bold']").Click();
		await cut.InvokeAsync(cut.Instance.OnSubmitRequested);

		// Either Disabled or ReadOnly alone must block both formatting through the module's apply
		// call and submission.
		Assert.Empty(_module.Invocations["apply"]);
		Assert.Equal(0, submits);
	}

	[Fact]
	public async Task SourceViewStopsSubmit()
	{
		var submits = 0;
		var cut = Render<MarkdownEditor>(p => p.Add(e => e.SubmitOnEnter, true).Add(e => e.OnSubmit, () => submits++));
		// The first request submits. After switching to source view the second one doesn't, so the
		// count ends at 1.
		await cut.InvokeAsync(cut.Instance.OnSubmitRequested);
		cut.Find("[aria-label='Source view']").Click();
		await cut.InvokeAsync(cut.Instance.OnSubmitRequested);

		Assert.Equal(1, submits);
	}
}
