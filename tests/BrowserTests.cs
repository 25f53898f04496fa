/*
 * Drives the example app end to end in headless Chromium through Playwright. ExampleApp is a
 * shared xUnit fixture: it starts the server and browser once, and each test calls OpenAsync for a
 * fresh page. Tests type into the composer and click its toolbar buttons. They then read the
 * values the page shows in #markdown-value, #html-value and the #sent list.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Playwright;
using Xunit;
using static Microsoft.Playwright.Assertions;

public sealed class ExampleApp : IAsyncLifetime
{
	private readonly WebApplicationFactory<Program> _factory = new();
	private IPlaywright _playwright;
	private IBrowser _browser;

	public async Task<IPage> OpenAsync()
	{
		var page = await _browser.NewPageAsync();
		await page.GotoAsync(_factory.ClientOptions.BaseAddress.ToString());
		// Waits until the composer has rendered its initial bold text, so that clicks and
		// keystrokes don't land on a page that isn't ready yet.
		await page.Locator(".wf-mui-markdown-composer strong").WaitForAsync();
		return page;
	}

	public async Task InitializeAsync()
	{
		// Port 0 lets the OS pick a free port on a real Kestrel server, which an outside browser
		// can reach; this has to happen before StartServer.
		_factory.UseKestrel(0);
		_factory.StartServer();
		_playwright = await Playwright.CreateAsync();
		_browser = await _playwright.Chromium.LaunchAsync(new() { ExecutablePath = "/usr/bin/chromium", Args = new[] { "--no-sandbox" } });
	}

	public async Task DisposeAsync()
	{
		// Disposes in the reverse order of creation: the browser first, then Playwright, then the
		// server.
		await _browser.DisposeAsync();
		_playwright.Dispose();
		await _factory.DisposeAsync();
	}
}

public class BrowserTests(ExampleApp app) : IClassFixture<ExampleApp>
{
	[Theory]
	[InlineData("strong", "!", "#markdown-value", "Hello **world!**")]
	[InlineData("em", " more", "#html-value", "<p>Hello <em>HTML more</em></p>")]
	public async Task TypingChangesBoundValue(string tag, string typed, string output, string expected)
	{
		var page = await app.OpenAsync();
		// Clicking the tag and pressing End puts the caret at the end of that formatted run, so
		// typed text joins it: typing "!" inside strong gives "Hello **world!**".
		await page.Locator($".wf-mui-markdown-composer {tag}").ClickAsync();
		await page.Keyboard.PressAsync("End");
		await page.Keyboard.TypeAsync(typed);

		await Expect(page.Locator(output)).ToHaveTextAsync(expected);
	}

	[Fact]
	public async Task ToolbarActionsToggleTheirMarkdown()
	{
		var page = await app.OpenAsync();
		// Accepts every dialog with the URL that the Link case expects to see in its Markdown.
		page.Dialog += async (_, dialog) => await dialog.AcceptAsync("https://example.com");
		var composer = page.Locator(".wf-mui-markdown-composer").First;
		var value = page.Locator("#markdown-value");
		await composer.ClickAsync();
		await page.Keyboard.PressAsync("Control+A");
		await page.Keyboard.TypeAsync("Hi");
		// Each pair is a button label and the Markdown it should wrap around "Hi". A second click
		// on the same button must restore plain "Hi" and clear the button's active class.
		foreach (var (label, markdown) in new[] { ("Bold", "**Hi**"), ("Italic", "*Hi*"), ("Inline Code", "`Hi`"), ("Header 1", "# Hi"),
			("Header 2", "## Hi"), ("Bullet List", "- Hi"), ("Quote", "> Hi"), ("Link", "[Hi](https://example.com)"), ("Code Block", "```\nHi\n```") })
		{
			var button = page.GetByRole(AriaRole.Button, new() { Name = label, Exact = true }).First;
			// Re-selects the text on every pass, because the previous button click takes focus
			// away from the composer.
			await composer.ClickAsync();
			await page.Keyboard.PressAsync("Control+A");
			await button.ClickAsync();
			await Expect(value).ToHaveTextAsync(markdown);
			await Expect(button).ToHaveClassAsync("wf-mui-md-format-active");
			await button.ClickAsync();
			await Expect(value).ToHaveTextAsync("Hi");
			await Expect(button).Not.ToHaveClassAsync("wf-mui-md-format-active");
		}
	}

	[Fact]
	public async Task EnterSubmitsAndShiftEnterBreaksLine()
	{
		var page = await app.OpenAsync();
		var sent = page.Locator("#sent li");
		await page.Locator(".wf-mui-markdown-composer").First.ClickAsync();
		await page.Keyboard.PressAsync("End");
		await page.Keyboard.PressAsync("Shift+Enter");
		await page.Keyboard.TypeAsync("two");
		await Expect(page.Locator("#markdown-value")).ToContainTextAsync("two");
		// Shift+Enter has added a line without sending anything; only the plain Enter that follows
		// should submit.
		await Expect(sent).ToHaveCountAsync(0);
		await page.Keyboard.PressAsync("Enter");

		await Expect(sent).ToContainTextAsync("two");
	}

	[Fact]
	public async Task SourceViewEditsMarkdown()
	{
		var page = await app.OpenAsync();
		var toggle = page.GetByRole(AriaRole.Button, new() { Name = "Source view" }).First;
		await toggle.ClickAsync();
		// The source textarea shows the bound Markdown. Filling it updates the value at once, and
		// switching back renders the new Markdown as HTML, here an h1.
		await Expect(page.GetByTestId("markdown-source")).ToHaveValueAsync("Hello **world**");
		await page.GetByTestId("markdown-source").FillAsync("# Title");
		await Expect(page.Locator("#markdown-value")).ToHaveTextAsync("# Title");
		await toggle.ClickAsync();

		await Expect(page.Locator(".wf-mui-markdown-composer h1")).ToHaveTextAsync("Title");
	}
}
